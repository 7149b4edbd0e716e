/*
 * Adds a Play overload that applies one random draw from an AudioAsset (clip, pitch and volume)
 * plus its loop flag to the source, then starts playback after the asset's delay; a null asset is
 * ignored.
 */
using UnityEngine;

public static class AudioSourceExtensions
{
    public static void Play(this AudioSource audioSource, AudioAsset audioAsset)
    {
        if (audioAsset == null)
            return;
        var audioConfig = audioAsset.GetRandomAudioConfig();
        audioSource.clip = audioConfig.audioClip;
        audioSource.pitch = audioConfig.GetPitch();
        audioSource.volume = audioConfig.GetVolume();
        audioSource.loop = audioAsset.isLoop;
        audioSource.PlayDelayed(audioAsset.delay);
    }
}

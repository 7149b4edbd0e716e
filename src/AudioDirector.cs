/*
 * Plays music through a single audio source, starting with a test asset in Start.
 */
using UnityEngine;

public class AudioDirector : MonoBehaviour
{
    [SerializeField] protected AudioSource musicAudioSource;
    [SerializeField] protected AudioAsset musicAssetTest;

    [Range(0, 1)] [SerializeField] protected float soundVolume;
    [Range(0, 1)] [SerializeField] protected float musicVolume;

    void Start()
    {
        this.PlayMusic(musicAssetTest);
    }

    public void PlayMusic(AudioAsset musicAsset)
    {
        this.musicAudioSource.Play(musicAsset);
        // Scales whatever volume the source holds after Play by musicVolume, which the inspector
        // keeps between 0 and 1.
        this.musicAudioSource.volume *= musicVolume;
    }
}

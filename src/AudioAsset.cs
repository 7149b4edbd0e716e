/*
 * Describes a sound as an asset: a start delay, a loop flag and a weighted list of clips, each
 * with volume and pitch ranges. GetRandomAudioConfig hands the draw to WeightedRandom, which on
 * its first use reads the serialized outcomes through GetPresetOutcomes.
 */
using UnityEngine;

[CreateAssetMenu]
public class AudioAsset : ScriptableObject
{
    [System.Serializable]
    public class OutcomeAudioConfig : Outcome<AudioAsset.AudioConfig>
    {
        public OutcomeAudioConfig()
        {
            // Both ranges default to (1, 1), so a new entry plays at unchanged pitch and full
            // volume.
            element.pitchRange = Vector2.one;
            element.volumeRange = Vector2.one;
        }
    }

    [System.Serializable]
    public class WeightedRandomAudioConfig : WeightedRandom<AudioAsset.AudioConfig>
    {
        public OutcomeAudioConfig[] outcomes = new OutcomeAudioConfig[1] {
            new OutcomeAudioConfig()};

        public override Outcome<AudioConfig>[] GetPresetOutcomes()
        {
            return outcomes;
        }
    }

    [System.Serializable]
    public struct AudioConfig
    {
        public AudioClip audioClip;
        public Vector2 volumeRange;
        public Vector2 pitchRange;

        /// <summary>
        /// Returns a value between the two range ends, or exactly x when both ends are equal.
        /// </summary>
        public float GetPitch()
        {
            return Random.Range(pitchRange.x, pitchRange.y);
        }

        public float GetVolume()
        {
            return Random.Range(volumeRange.x, volumeRange.y);
        }
    }

    public float delay;
    public bool isLoop;
    public AudioAsset.WeightedRandomAudioConfig audioConfigs;

    public AudioAsset.AudioConfig GetRandomAudioConfig()
    {
        return audioConfigs.GetRandomElement();
    }
}

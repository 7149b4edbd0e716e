// Stand-in for the Unity engine (UnityEngine): silent audio clips and sources that keep their settings and a playing flag, for running the project's code outside Unity.
namespace UnityEngine
{
    /// <summary>A clip of silence with a length.</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    /// <summary>
    /// Plays nothing, but is playing from PlayDelayed until Stop; a clip that does not loop stops by
    /// itself after its delay and its length at the current pitch.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private float timeLeft;

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void PlayDelayed(float delay)
        {
            if (clip == null)
            {
                isPlaying = false;
                return;
            }
            isPlaying = true;
            timeLeft = delay + clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f);
        }

        public void Stop()
        {
            isPlaying = false;
        }

        private void Update()
        {
            if (!isPlaying || loop)
            {
                return;
            }
            timeLeft -= Time.deltaTime;
            if (timeLeft <= 0f)
            {
                isPlaying = false;
            }
        }
    }
}

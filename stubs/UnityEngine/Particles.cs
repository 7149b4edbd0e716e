// Stand-in for the Unity engine (UnityEngine): particle systems that emit nothing but play until stopped, for running the project's code outside Unity.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmitting = 1,
    }

    /// <summary>
    /// Starts playing whenever its object becomes active, and stays playing (and alive) until
    /// stopped; stopping with children also stops the systems on child objects.
    /// </summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        private void OnEnable()
        {
            isPlaying = true;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            ForEach(withChildren, system => system.isPlaying = false);
        }

        public bool IsAlive(bool withChildren = true)
        {
            bool alive = false;
            ForEach(withChildren, system => alive |= system.isPlaying);
            return alive;
        }

        private void ForEach(bool withChildren, System.Action<ParticleSystem> action)
        {
            action(this);
            if (withChildren)
            {
                ForEachInChildren(transform, action);
            }
        }

        private static void ForEachInChildren(Transform parent, System.Action<ParticleSystem> action)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                ParticleSystem system = child.GetComponent<ParticleSystem>();
                if (system != null)
                {
                    action(system);
                }
                ForEachInChildren(child, action);
            }
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): layers, colliders, rigidbodies that keep their values, and raycasts that hit nothing, for running the project's code outside Unity.
namespace UnityEngine
{
    /// <summary>A set of layers as bits: layer n is bit 1 &lt;&lt; n.</summary>
    [System.Serializable]
    public struct LayerMask
    {
        private static readonly string[] builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        private int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        /// <summary>The index of a built-in layer, or -1 for a name that is not defined.</summary>
        public static int NameToLayer(string layerName)
        {
            return layerName == null ? -1 : System.Array.IndexOf(builtInLayers, layerName);
        }
    }

    public enum QueryTriggerInteraction
    {
        Ignore = 1,
    }

    public enum ForceMode
    {
        Impulse = 1,
    }

    /// <summary>There is no collision world: every ray misses.</summary>
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return false;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    /// <summary>
    /// Keeps its values; impulses change its velocities (mass 1) unless it is kinematic. It is
    /// not simulated, so it never moves its transform.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!isKinematic)
            {
                velocity += force;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (!isKinematic)
            {
                angularVelocity += torque;
            }
        }

        /// <summary>
        /// Pushes away from the explosion point, lowered by upwardsModifier, with a force falling
        /// linearly to zero at explosionRadius; nothing happens beyond that radius.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 position = transform.position;
            float distance = Vector3.Distance(position, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = (position - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            AddForce(direction * (explosionForce * falloff), mode);
        }
    }
}

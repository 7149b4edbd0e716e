// Stand-in for the Unity engine's navigation (UnityEngine.AI): everywhere is walkable and agents walk straight to their destination, for running the project's code outside Unity.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public struct NavMeshQueryFilter
    {
        public int agentTypeID { get; set; }
        public int areaMask { get; set; }
    }

    public static class NavMesh
    {
        private static readonly string[] builtInAreas = { "Walkable", "Not Walkable", "Jump" };

        /// <summary>The index of a built-in area, or -1 for a name that is not defined.</summary>
        public static int GetAreaFromName(string areaName)
        {
            return System.Array.IndexOf(builtInAreas, areaName);
        }

        /// <summary>Every point is on the nav mesh, so the point itself is found.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    /// <summary>The nav mesh builder of a room; there is nothing to build.</summary>
    public class NavMeshSurface : MonoBehaviour
    {
        public int agentTypeID { get; set; }

        public void BuildNavMesh()
        {
        }

        public void RemoveData()
        {
        }
    }

    /// <summary>
    /// Moves its transform in a straight line toward its destination at speed units per second
    /// (Time.deltaTime) and stops on it. Every path is complete.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        private Vector3 target;

        public float speed { get; set; } = 3.5f;
        public bool isStopped { get; set; }
        public bool hasPath { get; private set; }
        /// <summary>True from SetDestination until the agent's next update computes the path.</summary>
        public bool pathPending { get; private set; }
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;

        /// <summary>The straight-line distance left to the destination; 0 without a path.</summary>
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, target) : 0f;

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            pathPending = true;
            return true;
        }

        public void ResetPath()
        {
            hasPath = false;
            pathPending = false;
        }

        private void Update()
        {
            if (pathPending)
            {
                pathPending = false;
                hasPath = true;
            }
            if (!hasPath || isStopped)
            {
                return;
            }
            transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
        }
    }
}

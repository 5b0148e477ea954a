// Stands in for Unity's navigation: the walkable surface is the ground plane y = 0, paths are
// found at once and an agent walks straight to its destination.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return System.Math.Abs(sourcePosition.y) <= maxDistance;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool isStopped;
        private Vector3 target;
        private bool hasPath;

        public Vector3 destination { get => target; set => SetDestination(value); }
        public bool pathPending => false;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, target) : 0f;

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasPath = true;
            return true;
        }

        // Run by Engine.Frame: walks toward the destination at speed, stopping on it exactly.
        internal void Step(float deltaTime)
        {
            if (!hasPath || isStopped)
                return;
            Vector3 toTarget = target - transform.position;
            if (toTarget.magnitude <= speed * deltaTime)
            {
                transform.position = target;
                hasPath = false;
            }
            else
                transform.position += toTarget.normalized * (speed * deltaTime);
        }
    }
}

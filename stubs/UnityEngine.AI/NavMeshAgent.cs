// Stand-in for UnityEngine.AI.NavMeshAgent: walks its straight path on the y = 0 plane at its speed, turning to face
// the way, and stops at stoppingDistance from the path's end.
namespace UnityEngine.AI
{
    /// <summary>
    /// Moves in LateUpdate ahead of the game's own LateUpdate: Unity's AI update runs after Update and coroutines.
    /// </summary>
    [DefaultExecutionOrder(int.MinValue)]
    public class NavMeshAgent : Behaviour
    {
        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_AngularSpeed = 120f;
        [SerializeField] private float m_StoppingDistance;
        [SerializeField] private bool m_UpdateRotation = true;

        private Vector3[] corners;
        private int next;

        public float speed { get => m_Speed; set => m_Speed = value; }
        public float angularSpeed { get => m_AngularSpeed; set => m_AngularSpeed = value; }
        public float stoppingDistance { get => m_StoppingDistance; set => m_StoppingDistance = value; }
        public bool updateRotation { get => m_UpdateRotation; set => m_UpdateRotation = value; }
        public bool isStopped { get; set; }
        /// <summary>
        /// Setting velocity in this stub only stores the value, and the next LateUpdate overwrites
        /// it; in Unity, setting it moves the agent by hand.
        /// </summary>
        public Vector3 velocity { get; set; }
        public bool hasPath => corners != null;
        /// <summary>
        /// Always false in this stub, since paths are worked out at once; in Unity it is true while
        /// a requested path is still being calculated.
        /// </summary>
        public bool pathPending => false;
        /// <summary>
        /// True in this stub whenever the component is active and enabled, wherever the agent
        /// stands; in Unity it also needs the agent to be placed on the navmesh.
        /// </summary>
        public bool isOnNavMesh => isActiveAndEnabled;

        public float remainingDistance
        {
            get
            {
                if (corners == null) return 0f;
                Vector3 here = transform.position;
                here.y = 0f;
                float total = Vector3.Distance(here, corners[next]);
                for (int i = next + 1; i < corners.Length; i++) total += Vector3.Distance(corners[i - 1], corners[i]);
                return total;
            }
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            if (!isOnNavMesh) return false;
            NavMesh.Straight(transform.position, targetPosition, path);
            return true;
        }

        public bool SetDestination(Vector3 target)
        {
            var path = new NavMeshPath();
            return CalculatePath(target, path) && SetPath(path);
        }

        public bool SetPath(NavMeshPath path)
        {
            if (!isOnNavMesh || path.Corners.Length == 0) return false;
            corners = path.Corners;
            next = Mathf.Min(1, corners.Length - 1);
            return true;
        }

        public void ResetPath() => corners = null;

        /// <summary>Moves by offset along the plane, as far as carving obstacles let it.</summary>
        public void Move(Vector3 offset)
        {
            if (!isOnNavMesh) return;
            var path = new NavMeshPath();
            NavMesh.Straight(transform.position, transform.position + offset, path);
            transform.position = path.Corners[1];
        }

        private void OnDisable()
        {
            corners = null;
            velocity = Vector3.zero;
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            if (corners == null || isStopped)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 start = transform.position;
            start.y = 0f;
            Vector3 here = start;
            float step = Mathf.Min(m_Speed * dt, remainingDistance - m_StoppingDistance);
            while (step > 0f)
            {
                Vector3 corner = corners[next];
                float d = Vector3.Distance(here, corner);
                if (d > step || next == corners.Length - 1)
                {
                    here = Vector3.MoveTowards(here, corner, step);
                    break;
                }
                here = corner;
                step -= d;
                next++;
            }
            transform.position = here;
            velocity = (here - start) / dt;
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            if (m_UpdateRotation && flat.sqrMagnitude > 1E-6f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), m_AngularSpeed * dt);
            // At the very end of the path the agent no longer has one.
            if (Vector3.Distance(here, corners[corners.Length - 1]) < 0.01f) corners = null;
        }
    }
}

// Stand-in for UnityEngine.Rigidbody and CharacterJoint: their settings are held; bodies keep still (nothing is
// simulated), and forces only change the held velocities.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_LinearDamping;
        [SerializeField] private float m_AngularDamping = 0.05f;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private RigidbodyInterpolation m_Interpolate;
        [SerializeField] private CollisionDetectionMode m_CollisionDetection;
        [SerializeField] private int m_SolverIterations = 6;
        [SerializeField] private float m_MaxDepenetrationVelocity = 1E+32f;
        [SerializeField] private float m_MaxAngularVelocity = 7f;

        public float mass { get => m_Mass; set => m_Mass = value; }
        public float linearDamping { get => m_LinearDamping; set => m_LinearDamping = value; }
        public float angularDamping { get => m_AngularDamping; set => m_AngularDamping = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public RigidbodyInterpolation interpolation { get => m_Interpolate; set => m_Interpolate = value; }
        public CollisionDetectionMode collisionDetectionMode { get => m_CollisionDetection; set => m_CollisionDetection = value; }
        public int solverIterations { get => m_SolverIterations; set => m_SolverIterations = value; }
        public float maxDepenetrationVelocity { get => m_MaxDepenetrationVelocity; set => m_MaxDepenetrationVelocity = value; }
        public float maxAngularVelocity { get => m_MaxAngularVelocity; set => m_MaxAngularVelocity = value; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // The change is added to linearVelocity at once. In Unity, a force is applied during
            // the next simulation step, so the velocity read right after AddForce is still the old
            // one.
            if (!m_IsKinematic) linearVelocity += Change(force, mode);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            // Torque is converted by the same rules as force, so the Force and Impulse modes
            // divide by mass, where Unity divides by the inertia tensor. The maxAngularVelocity
            // clamp is also applied at once rather than during a simulation step.
            angularVelocity = Vector3.ClampMagnitude(angularVelocity + Change(transform.TransformDirection(torque), mode), m_MaxAngularVelocity);
        }

        private Vector3 Change(Vector3 amount, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.VelocityChange: return amount;
                case ForceMode.Impulse: return amount / m_Mass;
                case ForceMode.Acceleration: return amount * Time.deltaTime;
                default: return amount * Time.deltaTime / m_Mass;
            }
        }
    }

    [Serializable]
    public struct SoftJointLimit
    {
        public float limit;
    }

    public class CharacterJoint : Component
    {
        [SerializeField] private Rigidbody m_ConnectedBody;
        [SerializeField] private Vector3 m_Axis = Vector3.right;
        [SerializeField] private Vector3 m_SwingAxis = Vector3.up;
        [SerializeField] private SoftJointLimit m_LowTwistLimit;
        [SerializeField] private SoftJointLimit m_HighTwistLimit;
        [SerializeField] private SoftJointLimit m_Swing1Limit;
        [SerializeField] private SoftJointLimit m_Swing2Limit;
        [SerializeField] private bool m_EnablePreprocessing = true;
        [SerializeField] private bool m_EnableProjection;

        public Rigidbody connectedBody { get => m_ConnectedBody; set => m_ConnectedBody = value; }
        public Vector3 axis { get => m_Axis; set => m_Axis = value; }
        public Vector3 swingAxis { get => m_SwingAxis; set => m_SwingAxis = value; }
        public SoftJointLimit lowTwistLimit { get => m_LowTwistLimit; set => m_LowTwistLimit = value; }
        public SoftJointLimit highTwistLimit { get => m_HighTwistLimit; set => m_HighTwistLimit = value; }
        public SoftJointLimit swing1Limit { get => m_Swing1Limit; set => m_Swing1Limit = value; }
        public SoftJointLimit swing2Limit { get => m_Swing2Limit; set => m_Swing2Limit = value; }
        public bool enablePreprocessing { get => m_EnablePreprocessing; set => m_EnablePreprocessing = value; }
        public bool enableProjection { get => m_EnableProjection; set => m_EnableProjection = value; }
    }
}

using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    public Renderer motionVectorRenderer;
    Rigidbody m_Rigidbody;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // The motion angle below divides by this same cap, so changing it also rescales the value
        // sent to the shader.
        m_Rigidbody.maxAngularVelocity = 100;
    }

    void Update()
    {
        // Forward / Backward
        if (Input.GetKey(KeyCode.UpArrow))
        {
            // VelocityChange ignores mass and is applied every frame in Update, so how fast the
            // wheel spins up depends on frame rate.
            m_Rigidbody.AddRelativeTorque(new Vector3(-1.0f * acceleration, 0, 0), ForceMode.VelocityChange);
        }
        else if(Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1.0f * acceleration, 0, 0), ForceMode.VelocityChange);
        }

        // Calculate motion angle from angular velocity of wheel with respect to its own rotation axis:
        Vector3 localAngularVelocity = transform.InverseTransformDirection(m_Rigidbody.angularVelocity);
        float motionAngle = -localAngularVelocity.x / 100.0f; // We divide by 100 because we set this.GetComponent<Rigidbody>().maxAngularVelocity of the wheels to 100

        if (motionVectorRenderer)
        {
            // Set MotionAmount based on wheel's velocity. This will lead to UV animation with accurate motion vectors.
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(motionAngle, -1.0f/4.0f, 1.0f/4.0f));
        }
    }

    static class Uniforms
    {
        /// <summary>
        /// The property ID is looked up once and reused, instead of hashing the name on every
        /// SetFloat call.
        /// </summary>
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
}

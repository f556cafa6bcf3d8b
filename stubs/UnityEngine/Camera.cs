// Stand-in for UnityEngine.Camera: perspective and orthographic projection from the camera's transform onto the
// 1920 x 1080 screen; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main => Engine.FindAll<Camera>(false).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        /// <summary>
        /// This is always the screen's ratio and cannot be set, whereas Unity's aspect can be
        /// assigned and then holds until reset.
        /// </summary>
        public float aspect => Screen.width / (float)Screen.height;

        /// <summary>Half the view's height at distance 1 (perspective) or in world units (orthographic).</summary>
        private float HalfHeight => m_Orthographic ? m_OrthographicSize : (float)System.Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            // The whole screen is the view here; Unity maps the point through the camera's
            // viewport rect, which this stub does not have.
            float x = (pos.x / Screen.width * 2f - 1f) * HalfHeight * aspect;
            float y = (pos.y / Screen.height * 2f - 1f) * HalfHeight;
            Transform t = transform;
            if (m_Orthographic)
                return new Ray(t.position + t.rotation * new Vector3(x, y, m_NearClipPlane), t.forward);
            Vector3 onNear = new Vector3(x, y, 1f) * m_NearClipPlane;
            return new Ray(t.position + t.rotation * onNear, t.rotation * onNear);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float scale = m_Orthographic ? 1f : local.z;
            float halfHeight = HalfHeight * scale;
            return new Vector3(local.x / (halfHeight * aspect) * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
        }

        /// <summary>Nothing is drawn here.</summary>
        public void Render() { }
    }
}

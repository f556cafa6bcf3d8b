// Stand-in for UnityEngine.Canvas, CanvasRenderer and CanvasGroup: values held, nothing draws.
namespace UnityEngine
{
    /// <summary>
    /// Only the overlay mode exists here, whereas Unity's RenderMode also has ScreenSpaceCamera and
    /// WorldSpace.
    /// </summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private int m_SortingOrder;

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set => m_RenderMode = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }
    }

    public sealed class CanvasRenderer : Component { }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;

        /// <summary>Clamped to 0..1 as Unity does.</summary>
        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }
    }
}

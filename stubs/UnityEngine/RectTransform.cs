// Stand-in for UnityEngine.RectTransform: anchors, pivot, size and the rect computed from the parent's, as Unity lays them out.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchoredPosition;
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 change = value - offsetMin;
                m_SizeDelta -= change;
                m_AnchoredPosition += Vector2.Scale(change, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 change = value - offsetMax;
                m_SizeDelta += change;
                m_AnchoredPosition += Vector2.Scale(change, m_Pivot);
            }
        }

        /// <summary>The size from the parent's rect and the anchors; a root's rect is the screen.</summary>
        public Rect rect
        {
            get
            {
                // With no RectTransform parent, the size is always the fixed 1920 x 1080 screen
                // and sizeDelta is ignored, unlike Unity, where such a root's rect takes its size
                // from its sizeDelta.
                Vector2 size = parent is RectTransform p
                    ? Vector2.Scale(p.rect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta
                    : new Vector2(Screen.width, Screen.height);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }
    }
}

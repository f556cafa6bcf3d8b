// Stand-in for UnityEngine.UI.RawImage: the UV rectangle held (nothing draws).
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Rect uvRect
        {
            get => m_UVRect;
            set => m_UVRect = value;
        }
    }
}

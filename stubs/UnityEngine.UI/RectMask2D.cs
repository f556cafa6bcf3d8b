// Stand-in for UnityEngine.UI.RectMask2D: marks a clipping area; nothing draws, so it clips nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class RectMask2D : UIBehaviour { }
}

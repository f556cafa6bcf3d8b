// Stand-in for TMPro.TMP_FontAsset: a font reference that texts carry (no glyphs; nothing draws).
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }
}

// Stand-in for TMPro.TextMeshProUGUI (text on a canvas) and TMPro.TextMeshPro (text in the world): TMP_Text as it is.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}

/*
 * Paints a segmented stat bar from a 0–1 ratio and shows a value text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Sabit sayida dilimi verilen orana gore dolu/bos olarak boyayan bar; sifirdan
// buyuk oran en az bir dilimi doldurur, fazlasi dilim sayisina sikistirilir.
public class StatBar : MonoBehaviour
{
    [SerializeField] private Image[] segments;
    [SerializeField] private TMP_Text valueText;

    [SerializeField] private Color filledColor = new Color(0.96f, 0.7f, 0.15f);
    [SerializeField] private Color emptyColor = new Color(0.16f, 0.17f, 0.2f);

    public void Set(float ratio, string value)
    {
        int filled = ratio <= 0f
            ? 0
            : Mathf.Clamp(Mathf.RoundToInt(ratio * segments.Length), 1, segments.Length);

        for (int i = 0; i < segments.Length; i++)
            segments[i].color = i < filled ? filledColor : emptyColor;

        valueText.text = value;
    }
}

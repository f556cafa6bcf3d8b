/*
 * Shows one node of the soldier upgrade tree on the barracks upgrade page: its name, its price
 * label, a fill colour for owned, available or locked, and a frame colour for selection. Callers
 * attach click handling through Button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Kisla yukseltme agacindaki tek dugum: ad, fiyat etiketi, dolgu ve cerceve rengi.
public class UpgradeNodeView : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private Image fill;
    [SerializeField] private Image frame;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text priceText;

    public Button Button => button;

    public void Set(string displayName, string priceLabel, Color fillColor, Color frameColor)
    {
        nameText.text = displayName;
        priceText.text = priceLabel;
        fill.color = fillColor;
        frame.color = frameColor;
    }
}

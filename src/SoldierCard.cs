/*
 * Renders one soldier recruitment card from a single Set call: name, role, portrait, price plate,
 * lock and selection. A card is locked only when the soldier is off the field and unaffordable.
 * On-field cards show a status label in place of the price, and selection still tints the frame
 * and glow.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Tek asker karti: seciliyse vurgulu cerceve + halo, degilse sade cerceve;
// portre yoksa gizlenir.
public class SoldierCard : MonoBehaviour
{
    [SerializeField] private Button button;
    public Button Button => button;
    [SerializeField] private Image frame;
    [SerializeField] private Image glow;
    [SerializeField] private Image portrait;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text roleText;
    [SerializeField] private Image pricePlate;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private GameObject lockIcon;

    [SerializeField] private Color accent = new Color(0.94f, 0.32f, 0.12f);
    [SerializeField] private Color normalFrame = new Color(0.17f, 0.16f, 0.15f);
    [SerializeField] private Color plateColor = new Color(0.1f, 0.094f, 0.09f);
    [SerializeField] private Color onFieldColor = new Color(0.36f, 0.82f, 0.36f);
    [SerializeField] private Color textMain = new Color(0.95f, 0.93f, 0.92f);
    [SerializeField] private Color textDim = new Color(0.45f, 0.43f, 0.42f);

    public void Set(string title, string role, Sprite picture, int price,
                    bool onField, bool affordable, bool selected)
    {
        // Name is uppercased with Turkish casing, as on option cards.
        nameText.text = TurkishText.Upper(title);
        roleText.text = role;

        portrait.sprite = picture;
        portrait.enabled = picture != null;

        // A soldier already on the field is never locked, even when the player cannot afford the
        // price.
        bool locked = !onField && !affordable;
        // Locked portraits are greyed and semi-transparent.
        portrait.color = locked ? new Color(0.45f, 0.45f, 0.45f, 0.6f) : Color.white;

        nameText.color = locked ? textDim : textMain;
        lockIcon.SetActive(locked);

        if (onField)
        {
            priceText.text = "SAHADA";
            priceText.color = onFieldColor;
            // The plate is the on-field colour at 25% brightness, fully opaque; for example, green
            // 0.82 becomes 0.205.
            pricePlate.color = new Color(
                onFieldColor.r * 0.25f, onFieldColor.g * 0.25f, onFieldColor.b * 0.25f, 1f);
        }
        else
        {
            // Example: a price of 150 shows as "$150".
            priceText.text = string.Format("${0}", price);
            priceText.color = locked ? textDim : textMain;
            // The selection tint reaches the price plate only for off-field soldiers.
            pricePlate.color = selected
                ? new Color(accent.r, accent.g, accent.b, 0.38f)
                : plateColor;
        }

        // Secili kartta vurgulu cerceve + halo.
        frame.color = selected ? accent : normalFrame;
        glow.enabled = selected;
    }
}

/*
 * Displays one shop item card and its selection state. Set fills the text, icon and price, and
 * dims them when the item is not affordable. SetSelected recolours the frame and the optional
 * showcase parts. Set reads the selected flag stored by SetSelected, keeping the spotlight on for
 * a selected card even when it is unaffordable, so calling SetSelected before Set matters for that
 * spotlight.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mağaza item kartı. Fotoğraf varsa yandaki ikonu onu taşır, yoksa 1-2 harfli biçim etiketi.
/// </summary>
public class MarketCard : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private Image frame;
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text iconText;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private TMP_Text tagsText;
    [SerializeField] private Color nameColor = new Color(0.95f, 0.93f, 0.92f);
    [SerializeField] private Color dimColor = new Color(0.45f, 0.43f, 0.42f);

    [Header("Vitrin")]
    [SerializeField] private TMP_Text categoryText;
    [SerializeField] private Image categoryChip;
    [SerializeField] private Image pricePlate;
    [SerializeField] private Image glow;
    [SerializeField] private Image spot;
    [SerializeField] private GameObject lockIcon;
    [SerializeField] private Color plateColor = new Color(0.16f, 0.15f, 0.15f);
    [SerializeField] private Color selectedPlate = new Color(0.94f, 0.32f, 0.12f, 0.35f);

    private bool selected;

    public Button Button { get { return button; } }

    /// <summary>Kartı verilen satırla doldurur.</summary>
    public void Set(string title, string tags, string category, Sprite iconSprite, string iconLabel,
        string price, Color priceColor, bool affordable)
    {
        // The title is shown uppercased through TurkishText.Upper.
        nameText.text = TurkishText.Upper(title);
        tagsText.text = tags;
        priceText.text = price;
        priceText.color = affordable ? priceColor : dimColor;

        icon.sprite = iconSprite;
        // With a sprite the letter label is cleared; without one the Image is disabled and
        // iconLabel is shown instead.
        icon.enabled = iconSprite != null;
        // Unaffordable items get a half-transparent grey icon tint and a 0.45-alpha letter label.
        icon.color = affordable ? Color.white : new Color(0.55f, 0.55f, 0.55f, 0.55f);
        iconText.text = iconSprite != null ? "" : iconLabel;
        iconText.alpha = affordable ? 1f : 0.45f;
        nameText.color = affordable ? nameColor : dimColor;

        // The showcase fields are optional and checked for null; the button, frame, icon and main
        // texts are not checked.
        if (categoryText != null) categoryText.text = category;
        if (lockIcon != null) lockIcon.SetActive(!affordable);
        // SetSelected does not change the spot itself; the spot only updates on the next Set.
        if (spot != null) spot.enabled = affordable || selected;
    }

    /// <summary>Çerçeveyi ve vitrin parçalarını seçili/normal durumuna çeker.</summary>
    public void SetSelected(bool isSelected, Color selectedColor, Color normalColor)
    {
        selected = isSelected;
        frame.color = isSelected ? selectedColor : normalColor;
        if (glow != null) glow.enabled = isSelected;
        // The price plate and category chip both fall back to plateColor when the card is not
        // selected.
        if (pricePlate != null) pricePlate.color = isSelected ? selectedPlate : plateColor;
        if (categoryChip != null) categoryChip.color = isSelected ? selectedColor : plateColor;
    }
}

/*
 * Shows one selectable option card: title, detail, tag chip, icon and glow. Set fills the text,
 * with the title converted to Turkish uppercase. SetState then colours the card for selected and
 * available. SetState reads the tag text to decide whether the chip is visible, so it should run
 * after Set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionCard : MonoBehaviour
{
    [SerializeField] private Button button;
    public Button Button => button;
    [SerializeField] private Image border;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text detailText;
    [SerializeField] private TMP_Text tagText;
    [SerializeField] private Image icon;
    [SerializeField] private Image glow;
    [SerializeField] private Image tagChip;

    [SerializeField] private Color chipColor = new Color(0.1f, 0.094f, 0.09f);
    [SerializeField] private Color selectedBorder = new Color(0.96f, 0.7f, 0.15f);
    [SerializeField] private Color normalBorder = new Color(0.22f, 0.24f, 0.28f);
    [SerializeField] private Color accent = new Color(0.96f, 0.7f, 0.15f);
    [SerializeField] private Color titleColor = new Color(0.93f, 0.94f, 0.96f);
    [SerializeField] private Color detailColor = new Color(0.6f, 0.63f, 0.68f);
    [SerializeField] private Color dimColor = new Color(0.4f, 0.42f, 0.46f);

    public void Set(string title, string detail, string tag)
    {
        // Title is uppercased with TurkishText so 'i' and 'ı' map to 'İ' and 'I'.
        titleText.text = TurkishText.Upper(title);
        detailText.text = detail;
        tagText.text = tag;
    }

    // Kartin ikonunu degistirir. Icon atanmamissa sessizce atlanir.
    public void SetIcon(Sprite sprite)
    {
        if (icon == null) return;
        icon.sprite = sprite;
        icon.enabled = sprite != null;
    }

    public void SetState(bool selected, bool available)
    {
        border.color = selected ? selectedBorder : normalBorder;
        // An unavailable card cannot be clicked, but it can still show as selected.
        button.interactable = available;

        titleText.color = available ? titleColor : dimColor;
        detailText.color = available ? detailColor : dimColor;
        tagText.color = available ? accent : dimColor;

        // Available resets the icon to white; unavailable keeps its current RGB at 35% alpha.
        if (icon != null)
            icon.color = available
                ? Color.white
                : new Color(icon.color.r, icon.color.g, icon.color.b, 0.35f);

        if (glow != null) glow.enabled = selected;

        // Etiket bos birakildiginda cip gorunmez.
        if (tagChip != null)
        {
            tagChip.enabled = !string.IsNullOrEmpty(tagText.text);
            // A selected chip uses a translucent tint of the selected border colour at alpha 0.38.
            tagChip.color = selected
                ? new Color(selectedBorder.r, selectedBorder.g, selectedBorder.b, 0.38f)
                : chipColor;
        }
    }
}

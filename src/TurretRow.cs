/*
 * Fills one row of the turret bench's Manage tab: a summary line and four buttons (weapon,
 * priority, armor, sell) with their labels. Callers attach click handling through the buttons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Yonet sekmesindeki tek taret satiri: ozet + silah, oncelik, govde ve satis butonlari.
public class TurretRow : MonoBehaviour
{
    [SerializeField] private TMP_Text summaryText;
    [SerializeField] private Button weaponButton;
    [SerializeField] private TMP_Text weaponLabel;
    [SerializeField] private Button priorityButton;
    [SerializeField] private TMP_Text priorityLabel;
    [SerializeField] private Button armorButton;
    [SerializeField] private TMP_Text armorLabel;
    [SerializeField] private Button sellButton;
    [SerializeField] private TMP_Text sellLabel;

    public Button WeaponButton => weaponButton;
    public Button PriorityButton => priorityButton;
    public Button ArmorButton => armorButton;
    public Button SellButton => sellButton;

    public void SetSummary(string text)
    {
        summaryText.text = text;
    }

    public void SetWeapon(string text, bool interactable)
    {
        weaponLabel.text = text;
        weaponButton.interactable = interactable;
    }

    /// <summary>
    /// Cycling the priority is free, so this button is always usable.
    /// </summary>
    public void SetPriority(string text)
    {
        priorityLabel.text = text;
    }

    public void SetArmor(string text, bool interactable)
    {
        armorLabel.text = text;
        armorButton.interactable = interactable;
    }

    /// <summary>
    /// Selling always pays something back, so this button is always usable.
    /// </summary>
    public void SetSell(string text)
    {
        sellLabel.text = text;
    }
}

/*
 * Fills one repair-tab row with its summary, its button label and whether it can be used. Callers
 * attach click handling through RepairButton.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Tamir sekmesindeki tek satir: ozet bilgi + tamir butonu.
public class RepairRow : MonoBehaviour
{
    [SerializeField] private TMP_Text summaryText;
    [SerializeField] private Button repairButton;
    [SerializeField] private TMP_Text repairLabel;

    public Button RepairButton => repairButton;

    public void Set(string summary, string label, bool canUse)
    {
        summaryText.text = summary;
        repairLabel.text = label;
        repairButton.interactable = canUse;
    }
}

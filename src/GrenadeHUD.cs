/*
 * Shows the grenade count as x followed by the number and dims the group to emptyAlpha at zero. It
 * refreshes on every count change event.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GrenadeHUD : MonoBehaviour
{
    [SerializeField] private GrenadeThrower thrower;
    [SerializeField] private TMP_Text countText;
    [SerializeField] private Image icon;
    [SerializeField] private CanvasGroup group;
    [SerializeField] private float emptyAlpha = 0.45f;

    private void OnEnable()
    {
        thrower.CountChanged += Refresh;
        // This immediate refresh makes the label correct without waiting for a change event.
        Refresh(thrower.Count);
    }

    private void Start()
    {
        // Refreshes once more at Start, which runs after every object's Awake and OnEnable.
        Refresh(thrower.Count);
    }

    private void OnDisable()
    {
        thrower.CountChanged -= Refresh;
    }

    private void Refresh(int count)
    {
        countText.text = $"x{count}";
        group.alpha = count > 0 ? 1f : emptyAlpha;
    }
}

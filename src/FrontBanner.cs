/*
 * Shows a banner with the front name plus suffix whenever any gate opens. The banner pulses and
 * hides after duration seconds.
 */
using UnityEngine;
using TMPro;

public class FrontBanner : MonoBehaviour
{
    [SerializeField] private TMP_Text text;
    [SerializeField] private float duration = 3.5f;
    [SerializeField] private float pulseSpeed = 6f;
    [SerializeField] private string suffix = " AÇILDI";

    private float hideTime;

    private void Awake()
    {
        text.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        FrontGate.AnyGateOpened += Show;
    }

    private void OnDisable()
    {
        FrontGate.AnyGateOpened -= Show;
    }

    private void Show(string frontName)
    {
        text.text = frontName + suffix;
        text.gameObject.SetActive(true);
        // A second opening replaces the text and restarts the timer.
        hideTime = Time.time + duration;
    }

    private void Update()
    {
        // Does no work while hidden, until the next gate opens.
        if (!text.gameObject.activeSelf)
        {
            return;
        }

        if (Time.time >= hideTime)
        {
            text.gameObject.SetActive(false);
            return;
        }

        Color c = text.color;
        // Alpha pulses between 0.6 and 1.0 at pulseSpeed.
        c.a = 0.6f + 0.4f * Mathf.Abs(Mathf.Sin(Time.time * pulseSpeed));
        text.color = c;
    }
}

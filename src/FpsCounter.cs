/*
 * Counts frames against unscaled time and, every refreshInterval seconds, writes a colored FPS and
 * frame-time label.
 */
using UnityEngine;
using TMPro;

public class FpsCounter : MonoBehaviour
{
    [SerializeField] private TMP_Text label;
    [SerializeField] private float refreshInterval = 0.5f;
    [SerializeField] private Color goodColor = new Color(0.4f, 1f, 0.4f);
    [SerializeField] private Color okColor = new Color(1f, 0.85f, 0.3f);
    [SerializeField] private Color badColor = new Color(1f, 0.35f, 0.35f);

    private int frames;
    private float elapsed;

    private void Update()
    {
        frames++;
        elapsed += Time.unscaledDeltaTime;

        if (elapsed < refreshInterval)
        {
            return;
        }

        // For example, 30 frames in 0.5 s gives 60 FPS and 16.7 ms. Using unscaled time keeps
        // timeScale changes out of the figures.
        float fps = frames / elapsed;
        float frameMs = elapsed * 1000f / frames;
        // In TMP's SetText, the number after the colon is the count of decimal places.
        label.SetText("{0:0} FPS  {1:1} ms", fps, frameMs);
        // The color thresholds are: 55 and up is good, 30 up to 55 is ok, and below 30 is bad.
        label.color = fps >= 55f ? goodColor : (fps >= 30f ? okColor : badColor);

        frames = 0;
        elapsed = 0f;
    }
}

/*
 * Shows a temporary notice whenever GameMaps reports a newly unlocked map. A static hook
 * registered before the first scene loads builds a new overlay canvas with a centred label for
 * each event and attaches a MapUnlockBanner to it. That component pulses the label's alpha and
 * destroys the whole canvas after Duration seconds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Bir harita kilidi açılınca ekranda parlayan bildiri (5 sn sonra söner).</summary>
public class MapUnlockBanner : MonoBehaviour
{
    private const float Duration = 5f;
    private const float PulseSpeed = 4f;
    private static readonly Color Accent = new Color(0.94f, 0.32f, 0.12f);

    private TMP_Text text;
    private float hideTime;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init()
    {
        // Removing before adding keeps the handler from being subscribed twice if Init runs again
        // in the same session.
        GameMaps.MapUnlocked -= Show;
        GameMaps.MapUnlocked += Show;
    }

    private static void Show(int index)
    {
        // Borrows the font of any text already in the scene; if there is none, the label keeps
        // TextMeshPro's default font.
        TMP_Text fontSource = FindAnyObjectByType<TMP_Text>();
        GameObject go = new GameObject("MapUnlockBanner");
        Canvas canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // The high sorting order draws the banner above overlay canvases with lower orders.
        canvas.sortingOrder = 100;
        CanvasScaler scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        GameObject textGo = new GameObject("Text", typeof(RectTransform));
        textGo.transform.SetParent(go.transform, false);
        RectTransform rect = (RectTransform)textGo.transform;
        // Anchored at the horizontal centre, 72 percent of the way up the screen.
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.72f);
        rect.sizeDelta = new Vector2(1400, 200);
        TextMeshProUGUI label = textGo.AddComponent<TextMeshProUGUI>();
        if (fontSource != null) label.font = fontSource.font;
        label.alignment = TextAlignmentOptions.Center;
        label.fontSize = 56;
        label.fontStyle = FontStyles.Bold;
        label.color = Accent;
        // The label is not a raycast target, so it does not block clicks on the UI underneath.
        label.raycastTarget = false;
        label.text = "YENİ HARİTA AÇILDI: " + GameMaps.All[index].Title +
            "\n<size=55%><color=#EBEBEB>Ana menüden seçebilirsin.</color></size>";

        MapUnlockBanner banner = go.AddComponent<MapUnlockBanner>();
        banner.text = label;
        banner.hideTime = Time.time + Duration;
    }

    private void Update()
    {
        if (Time.time >= hideTime)
        {
            // Destroying the root object removes the canvas and label together with this
            // component.
            Destroy(gameObject);
            return;
        }
        Color c = text.color;
        // Alpha swings between 0.6 and 1.0; with PulseSpeed 4 the absolute sine repeats about
        // every 0.79 seconds.
        c.a = 0.6f + 0.4f * Mathf.Abs(Mathf.Sin(Time.time * PulseSpeed));
        text.color = c;
    }
}

using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hint banner across the lower middle of the screen. Banner replaces its text; AppendBanner
/// adds a line below a banner still showing. It fades out a few seconds after the last change, on
/// real time, so it also works while the game is frozen. Built in code on first use; it belongs to
/// the scene and goes when the scene unloads.
/// </summary>
public class TutorialHints : MonoBehaviour
{
    private const float Duration = 4f;
    private const float FadeTime = 0.5f;
    private static readonly Color TextColor = new Color(0.92f, 0.92f, 0.92f);

    private static TutorialHints instance;

    private TMP_Text label;
    private float hideTime;

    public static void Banner(string text) => Show(text);

    /// <summary>With no banner showing, this is the same as Banner.</summary>
    public static void AppendBanner(string text)
    {
        bool showing = instance != null && instance.label.gameObject.activeSelf;
        Show(showing ? instance.label.text + "\n" + text : text);
    }

    private static void Show(string text)
    {
        if (instance == null) instance = Create();
        instance.label.text = text;
        instance.label.gameObject.SetActive(true);
        instance.hideTime = Time.unscaledTime + Duration;
    }

    private static TutorialHints Create()
    {
        // Borrows the font of any TMP text in the scene, as MapUnlockBanner does.
        TMP_Text fontSource = FindAnyObjectByType<TMP_Text>();
        GameObject go = new GameObject("TutorialHints");
        Canvas canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Above the HUD, below MapUnlockBanner's 100.
        canvas.sortingOrder = 90;
        CanvasScaler scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        GameObject textGo = new GameObject("Text", typeof(RectTransform));
        textGo.transform.SetParent(go.transform, false);
        RectTransform rect = (RectTransform)textGo.transform;
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.3f);
        rect.sizeDelta = new Vector2(1400, 240);
        TextMeshProUGUI text = textGo.AddComponent<TextMeshProUGUI>();
        if (fontSource != null) text.font = fontSource.font;
        text.alignment = TextAlignmentOptions.Center;
        text.fontSize = 34;
        text.fontStyle = FontStyles.Bold;
        text.color = TextColor;
        text.raycastTarget = false;

        TutorialHints hints = go.AddComponent<TutorialHints>();
        hints.label = text;
        return hints;
    }

    private void Update()
    {
        if (!label.gameObject.activeSelf) return;
        float left = hideTime - Time.unscaledTime;
        if (left <= 0f)
        {
            label.gameObject.SetActive(false);
            return;
        }
        Color c = label.color;
        c.a = Mathf.Clamp01(left / FadeTime);
        label.color = c;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

// Builds the UI objects that Unity's editor would hold in a scene: canvases, panels, texts, images and buttons.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    internal static class Ui
    {
        public static GameObject Canvas(string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.AddComponent<Canvas>();
            go.AddComponent<CanvasScaler>();
            return go;
        }

        public static GameObject Panel(Transform parent, string name, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rect = (RectTransform)go.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            if (!active) go.SetActive(false);
            return go;
        }

        public static TextMeshProUGUI Text(Transform parent, string name, string value = "")
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var text = go.AddComponent<TextMeshProUGUI>();
            text.text = value;
            return text;
        }

        public static Image Image(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.AddComponent<Image>();
        }

        /// <summary>A button with its background image and, given a caption, a caption child named "Text".</summary>
        public static Button Button(Transform parent, string name, string caption = null)
        {
            Image image = Image(parent, name);
            var button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            if (caption != null) Text(image.transform, "Text", caption);
            return button;
        }

        public static TMP_Text Caption(this Button button) => button.GetComponentInChildren<TMP_Text>(true);

        /// <summary>A fill bar: a background with a child fill stretched from the left, as HUD bars scale it.</summary>
        public static RectTransform Bar(Transform parent, string name)
        {
            Image back = Image(parent, name);
            Image fill = Image(back.transform, "Fill");
            var rect = (RectTransform)fill.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0f, 0.5f);
            rect.sizeDelta = Vector2.zero;
            return rect;
        }
    }
}

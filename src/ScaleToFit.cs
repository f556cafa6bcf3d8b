/*
 * Keeps a fixed-design-size rect scaled uniformly to fit inside its parent, so layouts keep their
 * proportions at any aspect ratio.
 */
using UnityEngine;

// Rect'i tasarim boyutuna sabitler ve ebeveynine sigacak kadar olcekler;
// boylece ekran oranindan bagimsiz olarak tasarim orani korunur.
[RequireComponent(typeof(RectTransform))]
public class ScaleToFit : MonoBehaviour
{
    [SerializeField] private Vector2 designSize = new Vector2(1920f, 1080f);

    private void LateUpdate()
    {
        var rect = (RectTransform)transform;
        // Skips when there is no RectTransform parent or the parent has no size yet, which avoids
        // a zero scale.
        if (!(rect.parent is RectTransform parent) ||
            parent.rect.width <= 0f || parent.rect.height <= 0f)
        {
            return;
        }

        rect.sizeDelta = designSize;
        var scale = Mathf.Min(parent.rect.width / designSize.x,
                              parent.rect.height / designSize.y);
        transform.localScale = new Vector3(scale, scale, 1f);
    }
}

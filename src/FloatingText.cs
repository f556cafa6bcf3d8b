/*
 * Animates a short-lived label until its lifetime runs out and then destroys its object. Each
 * frame it ages, rises at a slowing speed, copies the main camera's rotation, shrinks from a pop
 * scale back to its base scale and fades out.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Yükselip solan, kısa ömürlü yazı.
/// </summary>
[RequireComponent(typeof(TMP_Text))]
public class FloatingText : MonoBehaviour
{
    [SerializeField]
    private float lifetime = 0.9f;

    [SerializeField]
    private float riseSpeed = 2f;

    [SerializeField]
    private float popScale = 1.5f;

    [SerializeField]
    private float popDuration = 0.15f;

    [SerializeField]
    private float fadeStart = 0.6f;

    private TMP_Text text;
    private Color baseColor;
    private Vector3 baseScale;
    private Transform cameraTransform;
    private float age;

    private void Awake()
    {
        text = GetComponent<TMP_Text>();
        baseColor = text.color;
        baseScale = transform.localScale;

        // Without a main camera at Awake the label keeps its own rotation for its whole life.
        if (Camera.main != null)
        {
            cameraTransform = Camera.main.transform;
        }
    }

    /// <summary>
    /// Calls Update at once so the first rendered frame already has the pop scale, camera rotation
    /// and alpha; this also adds one deltaTime to age.
    /// </summary>
    public void Show(string message)
    {
        text.text = message;
        Update();
    }

    private void Update()
    {
        age += Time.deltaTime;
        if (age >= lifetime)
        {
            Destroy(gameObject);
            return;
        }

        float fraction = age / lifetime;

        // Başta daha hızlı yükselip süzülerek yavaşlar
        transform.position += Vector3.up * (riseSpeed * (1f - fraction) * Time.deltaTime);

        if (cameraTransform != null)
        {
            transform.rotation = cameraTransform.rotation;
        }

        // For example, at age 0.075 s with popDuration 0.15 the scale is Lerp(1.5, 1, 0.5) = 1.25
        // × the base scale.
        float popFraction = Mathf.Clamp01(age / popDuration);
        transform.localScale = baseScale * Mathf.Lerp(popScale, 1f, popFraction);

        Color color = baseColor;
        // fadeStart is a fraction of lifetime, not seconds: alpha stays full until 60% of the
        // lifetime and then drops linearly, so at fraction 0.8 InverseLerp gives 0.5 and alpha is
        // halved.
        color.a = baseColor.a * (1f - Mathf.InverseLerp(fadeStart, 1f, fraction));
        text.color = color;
    }
}

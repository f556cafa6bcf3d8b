/*
 * Pins an arrow to the screen edge, pointing toward the generator, while the generator is under
 * attack and off screen.
 */
using UnityEngine;

public class GeneratorIndicator : MonoBehaviour
{
    [SerializeField] private Generator generator;
    [SerializeField] private RectTransform arrow;
    [SerializeField] private float edgeMargin = 60f;
    private Camera mainCamera;

    private void Awake()
    {
        mainCamera = Camera.main;
    }

    private void Update()
    {
        Vector3 viewport = mainCamera.WorldToViewportPoint(generator.transform.position + Vector3.up);

        // A negative z means the point is behind the camera.
        bool offScreen = viewport.z < 0f || viewport.x < 0f || viewport.x > 1f || viewport.y < 0f || viewport.y > 1f;
        bool showArrow = generator.IsUnderAttack && offScreen;
        arrow.gameObject.SetActive(showArrow);
        if (!showArrow)
        {
            return;
        }

        Vector2 direction = new Vector2(viewport.x - 0.5f, viewport.y - 0.5f);
        if (viewport.z < 0f)
        {
            // Behind the camera the projected position is mirrored, so the direction is flipped to
            // point toward the generator.
            direction = -direction;
        }
        direction.Normalize();

        Vector2 half = new Vector2(Screen.width * 0.5f - edgeMargin, Screen.height * 0.5f - edgeMargin);
        float scaleToEdgeX = Mathf.Abs(direction.x) > 0.0001f ? half.x / Mathf.Abs(direction.x) : float.MaxValue;
        float scaleToEdgeY = Mathf.Abs(direction.y) > 0.0001f ? half.y / Mathf.Abs(direction.y) : float.MaxValue;
        // The smaller scale reaches the inset rectangle first. On 1920x1080 with margin 60, half
        // is (900, 480). A direction of (0.8, 0.6) gives scales 1125 and 800, so 800 wins and the
        // arrow sits 640 and 480 pixels from center.
        float scale = Mathf.Min(scaleToEdgeX, scaleToEdgeY);

        Vector2 center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        arrow.position = center + direction * scale;
        // The arrow is rotated by the angle of the direction measured from the screen's right.
        arrow.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
    }
}

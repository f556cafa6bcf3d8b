/*
 * Follows a target from a fixed pitch and distance, easing toward it with SmoothDamp in LateUpdate
 * and adding a Perlin-noise shake that AddShake raises and time wears off.
 */
using UnityEngine;

// Oyuncunun üzerinden, sabit bir açı ve mesafeyle izleyen üstten kamera.
public class TopDownCamera : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private float pitch = 60f;
    [SerializeField] private float distance = 20f;
    [SerializeField] private float smoothTime = 0.15f;

    [Header("Sarsıntı")]
    [SerializeField] private float maxShakeOffset = 0.5f;
    [SerializeField] private float shakeDecay = 2.5f;
    [SerializeField] private float shakeFrequency = 25f;

    private Vector3 velocity;
    private Vector3 followPosition;
    private float shake;

    private void Start()
    {
        // Rotation is set first, because GetDesiredPosition backs off along transform.forward.
        transform.rotation = Quaternion.Euler(pitch, 0f, 0f);
        followPosition = target != null ? GetDesiredPosition() : transform.position;
        transform.position = followPosition;
    }

    public void SetTarget(Transform newTarget) => target = newTarget;

    // Kamera titremesi: miktar 0-1 arasında birikir, zamanla söner.
    public void AddShake(float amount) => shake = Mathf.Clamp01(shake + amount);

    private void LateUpdate()
    {
        if (target == null) return;
        // Smoothing runs on followPosition, not the shaken position, so shake never feeds back
        // into the follow.
        followPosition = Vector3.SmoothDamp(followPosition, GetDesiredPosition(), ref velocity, smoothTime);
        transform.position = followPosition + GetShakeOffset();
        // Shake falls off linearly: a full 1 with decay 2.5 is gone after 0.4 seconds.
        shake = Mathf.Max(shake - shakeDecay * Time.deltaTime, 0f);
    }

    private Vector3 GetDesiredPosition() => target.position - transform.forward * distance;

    private Vector3 GetShakeOffset()
    {
        if (shake <= 0f)
        {
            return Vector3.zero;
        }

        float t = Time.time * shakeFrequency;
        // Perlin output in 0..1 is remapped to -1..1, and sampling along two different axes gives
        // X and Y separate wobble.
        float offsetX = Mathf.PerlinNoise(t, 0f) * 2f - 1f;
        float offsetY = Mathf.PerlinNoise(0f, t) * 2f - 1f;
        return (transform.right * offsetX + transform.up * offsetY) * (shake * maxShakeOffset);
    }
}

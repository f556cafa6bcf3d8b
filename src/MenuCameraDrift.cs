/*
 * Moves the camera on a slow closed loop around its starting position: x and z trace an ellipse
 * once per period while y bobs at 0.7 times that rate.
 */
using UnityEngine;

/// <summary>Ana menüde kamerayı yavaşça salınımla sallar.</summary>
public class MenuCameraDrift : MonoBehaviour
{
    [SerializeField] private Vector3 amplitude = new Vector3(1.2f, 0.25f, 0.4f);
    [SerializeField] private float period = 24f;

    private Vector3 origin;

    private void Start()
    {
        origin = transform.position;
    }

    private void Update()
    {
        const float tau = 2f * Mathf.PI;
        // t advances by 2π each period, so with period 24 one full x-z loop takes 24 seconds.
        float t = Time.time * tau / period;
        transform.position = origin + new Vector3(
            Mathf.Sin(t) * amplitude.x,
            Mathf.Sin(t * 0.7f) * amplitude.y,
            Mathf.Cos(t) * amplitude.z);
    }
}

/*
 * Plays one random clip at its spawn point, destroys itself after lifetime seconds, and scales by
 * radius over designRadius, so radius 3.15 with 4.5 gives scale 0.7.
 */
using UnityEngine;

public class ExplosionEffect : MonoBehaviour
{
    [SerializeField] private AudioClip[] clips;
    [SerializeField] private float volume = 1f;
    [SerializeField] private float lifetime = 3f;
    [Tooltip("Prefab'ın tasarlandığı yarıçap; efekt yarıçap / bu değer kadar ölçeklenir")]
    [SerializeField] private float designRadius = 4.5f;

    private void Start()
    {
        if (clips != null && clips.Length > 0)
            AudioSource.PlayClipAtPoint(clips[Random.Range(0, clips.Length)], transform.position, volume);
        Destroy(gameObject, lifetime);
    }

    public void SetRadius(float radius)
    {
        transform.localScale = Vector3.one * (radius / designRadius);
    }
}

using UnityEngine;

/// <summary>
/// Yerdeki güçlendirme: oyuncu üstünden geçince PowerUpManager'a alındığını bildirir; süresi
/// dolunca kendiliğinden kaybolur. PowerUpManager her düşen güçlendirmenin nesnesine ekler.
/// </summary>
public class PowerUpPickup : MonoBehaviour
{
    private PowerUpManager manager;
    private Transform player;
    private float radius;
    private float despawnTime;

    public PowerUpType Type { get; private set; }
    public int Id { get; private set; }

    public void Init(PowerUpManager owner, PowerUpType type, int id, Transform playerTransform, float pickupRadius, float lifetime)
    {
        manager = owner;
        Type = type;
        Id = id;
        player = playerTransform;
        radius = pickupRadius;
        despawnTime = Time.time + lifetime;
    }

    private void Update()
    {
        // Each peer lets its own copy expire, so nothing is sent when time runs out.
        if (Time.time >= despawnTime)
        {
            manager.Forget(this);
            Destroy(gameObject);
            return;
        }

        Vector3 offset = player.position - transform.position;
        // Only the local player picks up; height is ignored, so a pickup on a slope is still
        // reached.
        offset.y = 0f;
        if (offset.sqrMagnitude <= radius * radius)
        {
            manager.Collect(this);
        }
    }
}

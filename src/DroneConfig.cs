/*
 * Holds the tuning a drone reads through read-only properties: combat values for targeting and
 * shooting, and flight values for its follow point and visual motion. As a ScriptableObject asset
 * created from the asset menu, one set of values can be shared by many drones.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DroneConfig", menuName = "Holdout/Drone Config")]
public class DroneConfig : ScriptableObject
{
    [Header("Savaş")]
    [SerializeField] private float damage = 6f;
    /// <summary>
    /// Drone waits 1 / shotsPerSecond between shots, so a zero here would give an endless cooldown.
    /// </summary>
    [SerializeField] private float shotsPerSecond = 4f;
    [Tooltip("Yatay menzil (drone'dan zombiye)")]
    [SerializeField] private float range = 9f;
    [SerializeField] private float maxHealth = 120f;
    [Tooltip("Hedef bu kadar saniyede bir yeniden seçilir")]
    [SerializeField] private float retargetInterval = 0.25f;
    [Tooltip("Derece / sn")]
    [SerializeField] private float turnSpeed = 540f;
    [Tooltip("Mermi, zombinin ayak noktasının bu kadar yukarısına nişan alır")]
    [SerializeField] private float aimHeight = 1.1f;
    [Header("Uçuş")]
    [Tooltip("Oyuncunun ayak noktasından süzülme yüksekliği")]
    [SerializeField] private float hoverHeight = 3.3f;
    [Tooltip("Oyuncunun yanından uzaklık (dünya ekseninde: x sağ, z ileri)")]
    [SerializeField] private Vector2 followOffset = new Vector2(0.9f, -0.4f);
    [Tooltip("Aynı türden ikinci drone, birincinin bu kadar gerisinde (−z) uçar")]
    [SerializeField] private float slotSpacing = 1.1f;
    [SerializeField] private float followSmoothTime = 0.25f;
    [SerializeField] private float bobAmplitude = 0.12f;
    [SerializeField] private float bobFrequency = 1.6f;
    [Tooltip("Hareket yönüne doğru en fazla eğilme açısı")]
    [SerializeField] private float maxTilt = 15f;

    public float Damage => damage;
    public float ShotsPerSecond => shotsPerSecond;
    public float Range => range;
    public float MaxHealth => maxHealth;
    public float RetargetInterval => retargetInterval;
    public float TurnSpeed => turnSpeed;
    public float AimHeight => aimHeight;
    public float HoverHeight => hoverHeight;
    public Vector2 FollowOffset => followOffset;
    public float SlotSpacing => slotSpacing;
    public float FollowSmoothTime => followSmoothTime;
    public float BobAmplitude => bobAmplitude;
    public float BobFrequency => bobFrequency;
    public float MaxTilt => maxTilt;
}

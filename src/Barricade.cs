/*
 * Holds a buildable barricade's state. Awake takes its max health from the config by type and
 * links death to destroying the object. SetPlaced turns targeting, the NavMesh obstacle, the body
 * collider and gap registration on or off. Update applies the barbed-wire effect each frame.
 * Static events announce changes and removal, except from proxy instances, which run the wire
 * logic through NetMute.Run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// İnşa edilebilir bariyer. Yerleştirilmeden önce hedef alınmaz ve yolu kapatmaz. Dikenli tel
/// yolu kesmez; içindeki zombileri yavaşlatır ve onlara hasar verirken kendisi de aşınır.
/// </summary>
[RequireComponent(typeof(Health))]
[RequireComponent(typeof(Targetable))]
public class Barricade : MonoBehaviour
{
    [SerializeField] private TurretConfig config;
    [SerializeField] private BarricadeType type;

    [SerializeField] private BoxCollider bodyCollider;
    [SerializeField] private NavMeshObstacle obstacle;

    private Health health;
    private Targetable targetable;

    public BarricadeType Type => type;
    public bool IsPlaced { get; private set; }
    public Health Health => health;
    public bool IsBarbedWire => type == BarricadeType.BarbedWire;
    public BoxCollider Body => bodyCollider;
    /// <summary>
    /// BarricadeGaps reads this from the first barricade of each pair as the widest horizontal gap
    /// it will fill.
    /// </summary>
    public float GapClose => config.BarricadeGapClose;

    /// <summary>Gövde kutusunun dünya ölçeğindeki yarı boyutu.</summary>
    public Vector3 FootprintHalfSize => Vector3.Scale(bodyCollider.size, bodyCollider.transform.lossyScale) * 0.5f;

    public event Action<Barricade> Destroyed;
    public static event Action<Barricade> AnyChanged;
    public static event Action<Component> AnyRemoved;

    public bool IsProxy { get; private set; }

    public void MakeProxy()
    {
        IsProxy = true;
    }

    private void OnDestroy()
    {
        BarricadeGaps.Remove(this);
        if (!IsProxy)
        {
            AnyRemoved?.Invoke(this);
        }
    }

    private void Awake()
    {
        health = GetComponent<Health>();
        targetable = GetComponent<Targetable>();
        // Yalnızca yolu kapatırken hedef alınır
        targetable.OnlyWhenBlocking = true;

        health.SetMaxHealth(config.GetBarricadeHealth(type));
        health.Died += OnDied;
    }

    public void SetPlaced(bool placed)
    {
        IsPlaced = placed;
        // Barbed wire stays untargetable and carves no NavMesh even when placed, and it is never
        // registered as a gap end. Only its collider follows placement.
        targetable.enabled = placed && !IsBarbedWire;
        if (obstacle != null)
        {
            obstacle.enabled = placed && !IsBarbedWire;
        }
        bodyCollider.enabled = placed;
        BarricadeGaps.SetPlaced(this, placed && !IsBarbedWire);
        if (!IsProxy)
        {
            AnyChanged?.Invoke(this);
        }
    }

    private void Update()
    {
        if (IsProxy)
        {
            NetMute.Run(true, UpdateWire);
            return;
        }
        UpdateWire();
    }

    private void UpdateWire()
    {
        if (!IsPlaced || !IsBarbedWire || health.IsDead)
        {
            return;
        }

        Vector3 half = FootprintHalfSize;
        // The box is centred on the collider's world-space centre and uses world-scale half
        // extents. For example, size (2,1,0.5) at lossy scale (2,1,1) gives (2,0.5,0.25). Hits
        // beyond the 32-slot buffer are dropped.
        int count = Physics.OverlapBoxNonAlloc(bodyCollider.transform.TransformPoint(bodyCollider.center), half, overlaps,
            bodyCollider.transform.rotation, zombieMask, QueryTriggerInteraction.Ignore);

        // A zombie with several colliders gives several hits, but the set keeps it once, so it is
        // slowed and damaged only once per frame.
        zombiesInside.Clear();
        for (int i = 0; i < count; i++)
        {
            Zombie zombie = overlaps[i].GetComponentInParent<Zombie>();
            if (zombie != null && !zombie.Health.IsDead)
            {
                zombiesInside.Add(zombie);
            }
        }

        if (zombiesInside.Count == 0)
        {
            return;
        }

        foreach (Zombie zombie in zombiesInside)
        {
            zombie.ApplySlow(config.BarbedWireSlow, 0.2f);
            zombie.Health.TakeDamage(config.BarbedWireDamagePerSecond * Time.deltaTime);
        }

        // Wear grows with the number of zombies inside. At 5 per second, 3 zombies and a 0.02 s
        // frame, the wire loses 0.3 health.
        health.TakeDamage(config.BarbedWireWearPerSecond * zombiesInside.Count * Time.deltaTime);
    }

    private void OnDied()
    {
        // Listeners run while the object still exists. OnDestroy then drops it from BarricadeGaps.
        Destroyed?.Invoke(this);
        Destroy(gameObject);
    }

    [SerializeField] private LayerMask zombieMask = 1 << 7;

    private readonly Collider[] overlaps = new Collider[32];
    private readonly HashSet<Zombie> zombiesInside = new HashSet<Zombie>();
}

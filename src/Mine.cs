/*
 * Handles placed explosives of four kinds. Impact and Claymore mines poll Zombie.All every
 * checkInterval for a live zombie within a horizontal trigger radius, Claymores also requiring it
 * inside their front cone; Dynamite explodes when the fuse set at placement runs out; C4 explodes
 * only through DetonateAllC4. Proxy mines arm with a sound but never trigger, register as C4 or
 * raise the static events. Explode clears the placed state, raises Exploded, picks the blast by
 * kind and destroys the mine.
 */
using System.Collections.Generic;
using UnityEngine;

public enum MineKind
{
    Impact,
    Claymore,
    C4,
    Dynamite
}

public class Mine : MonoBehaviour
{
    public MineKind Kind => kind;

    [SerializeField] private ExplosivesConfig config;
    [SerializeField] private ExplosionEffect effectPrefab;
    [SerializeField] private MineKind kind;
    [SerializeField] private float checkInterval = 0.1f;

    /// <summary>
    /// Shared by every mine; entries are removed on explosion and on destroy, and DetonateAllC4
    /// skips any that are no longer placed.
    /// </summary>
    private static readonly List<Mine> placedC4 = new List<Mine>();

    private float nextCheck;
    private float fuseEndTime;

    public event System.Action<Mine> Exploded;

    public static event System.Action<Mine> AnyChanged;

    public static event System.Action<Component> AnyRemoved;

    public bool IsPlaced { get; private set; }

    public bool IsProxy { get; private set; }

    public void MakeProxy()
    {
        IsProxy = true;
    }

    public void SetPlaced(bool placed)
    {
        IsPlaced = placed;
        if (!IsProxy)
            AnyChanged?.Invoke(this);
        if (!placed)
            return;
        Sfx.At("mine_arm", transform.position, 0.7f, 4, 0.03f, 0.06f);
        if (IsProxy)
            return;
        if (kind == MineKind.C4)
            placedC4.Add(this);
        if (kind == MineKind.Dynamite)
            fuseEndTime = Time.time + ExtraContent.Instance.DynamiteFuse;
    }

    public static void DetonateAllC4()
    {
        // Iterates a copy because Explode removes each mine from placedC4 during the loop.
        Mine[] mines = placedC4.ToArray();
        foreach (Mine mine in mines)
        {
            if (mine != null && mine.IsPlaced)
                mine.Explode();
        }
    }

    public static bool AnyC4Placed => placedC4.Count > 0;

    private void OnDestroy()
    {
        placedC4.Remove(this);
        if (!IsProxy)
            AnyRemoved?.Invoke(this);
    }

    private void Update()
    {
        // C4 never polls; it waits for DetonateAllC4.
        if (!IsPlaced || kind == MineKind.C4 || IsProxy)
            return;
        if (kind == MineKind.Dynamite)
        {
            if (Time.time >= fuseEndTime)
                Explode();
            return;
        }
        if (Time.time < nextCheck)
            return;
        nextCheck = Time.time + checkInterval;

        // Claymores trigger at 60 percent of their blast radius, so a blast radius of 5 would
        // trigger at 3.
        float radius = kind == MineKind.Claymore
            ? ExtraContent.Instance.ClaymoreBlast.Radius * 0.6f
            : config.MineTriggerRadius;
        float sqrRadius = radius * radius;
        Vector3 center = transform.position;
        foreach (Zombie zombie in Zombie.All)
        {
            if (zombie == null)
                continue;
            Vector3 offset = zombie.transform.position - center;
            offset.y = 0f;
            if (!zombie.Health.IsDead && offset.sqrMagnitude <= sqrRadius && (kind != MineKind.Claymore || InCone(offset)))
            {
                Explode();
                return;
            }
        }
    }

    private bool InCone(Vector3 offset)
    {
        // ClaymoreAngle is the full cone width, so 90 accepts offsets within 45 degrees of
        // forward.
        return Vector3.Angle(transform.forward, offset) <= ExtraContent.Instance.ClaymoreAngle * 0.5f;
    }

    private void ExplodeCone(ExtraContent extra)
    {
        ExplosivesConfig.BlastSettings blast = extra.ClaymoreBlast;
        // The visuals sit 1.5 metres ahead at half radius, but damage below is measured from the
        // mine itself over the full radius.
        Explosion.BroadcastVisual(transform.position + transform.forward * 1.5f
            + Vector3.up * 0.4f, blast.Radius * 0.5f);
        if (effectPrefab != null)
            Instantiate(effectPrefab, transform.position + transform.forward * 1.5f
                + Vector3.up * 0.4f, Quaternion.identity).SetRadius(blast.Radius * 0.5f);
        GroundMarks.Scorch(transform.position + transform.forward * 1.5f, blast.Radius * 0.5f);

        Vector3 center = transform.position;
        float sqrRadius = blast.Radius * blast.Radius;
        // Iterates backward and rechecks the index so that removals from Zombie.All during the
        // loop neither skip entries nor run out of range.
        for (int i = Zombie.All.Count - 1; i >= 0; i--)
        {
            if (i >= Zombie.All.Count)
                continue;
            Zombie z = Zombie.All[i];
            Vector3 offset = z.transform.position - center;
            offset.y = 0f;
            if (offset.sqrMagnitude > sqrRadius || !InCone(offset))
                continue;
            float t = Mathf.Clamp01(offset.magnitude / blast.Radius);
            z.ApplyKnockback(offset.normalized, 1f, true);
            z.Health.TakeDamage(Mathf.Lerp(blast.CenterDamage, blast.EdgeDamage, t));
        }
    }

    private void Explode()
    {
        // Cleared first so that a DetonateAllC4 loop already in progress skips this mine.
        IsPlaced = false;
        placedC4.Remove(this);
        Exploded?.Invoke(this);

        Vector3 point = transform.position + Vector3.up * 0.2f;
        ExtraContent extra = ExtraContent.Instance;
        switch (kind)
        {
            case MineKind.Claymore:
                ExplodeCone(extra);
                break;
            case MineKind.C4:
                Explosion.Detonate(point, extra.C4Blast, effectPrefab);
                break;
            case MineKind.Dynamite:
                Explosion.Detonate(point, extra.DynamiteBlast, effectPrefab);
                break;
            // Impact mines land here and use the config's MineBlast.
            default:
                Explosion.Detonate(point, config.MineBlast, effectPrefab);
                break;
        }
        Destroy(gameObject);
    }
}

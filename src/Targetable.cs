/*
 * Keeps every enabled target zombies can aim at in one static list and answers distance queries
 * over it. Distances run to an approach point: the closest point on the collider if one is set,
 * otherwise a ground point under the transform, less a radius. FindNearest takes the lowest flat
 * distance plus penalty among living targets. FindNearestBlocker takes the closest living target
 * with an active, carving obstacle, within a limit.
 */
using UnityEngine;
using System.Collections.Generic;

// Zombilerin hedef alabileceği cisim: yaklaşma noktası ve en yakın hedef aramasını sunar.
[RequireComponent(typeof(Health))]
public class Targetable : MonoBehaviour
{
    [SerializeField] private Collider shape;
    [SerializeField] private float radius = 0.5f;
    [Tooltip("Havadaki hedeflerde (drone) yerden yükseklik: zombi bu kadar aşağıdaki zemin noktasına yürür")]
    [SerializeField] private float heightAboveGround;
    [Tooltip("En yakın hedef seçiminde mesafeye eklenen ceza; yakındaki başka hedefler önce seçilir")]
    [SerializeField] private float targetPenalty;

    public Health Health { get; private set; }
    public bool OnlyWhenBlocking { get; set; }
    public bool BlocksPath => obstacle != null && obstacle.isActiveAndEnabled && obstacle.carving;

    private UnityEngine.AI.NavMeshObstacle obstacle;
    private static readonly List<Targetable> all = new();

    private void Awake()
    {
        Health = GetComponent<Health>();
        // Passing true finds an obstacle even on an inactive child; BlocksPath still requires it
        // active and carving.
        obstacle = GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>(true);
    }

    /// <summary>
    /// The list is shared by all instances, so a disabled target drops out of every search.
    /// </summary>
    private void OnEnable() => all.Add(this);
    private void OnDisable() => all.Remove(this);

    // Yaklaşma noktası: şekil varsa ona en yakın yüzey noktası, yoksa yerdeki konum.
    public Vector3 GetApproachPoint(Vector3 from)
    {
        if (shape == null)
        {
            return transform.position - Vector3.up * heightAboveGround;
        }
        return shape.ClosestPoint(from);
    }

    // Şekil yoksa hedefe yarıçap kadar uzaktan varılmış sayılır.
    public float ApproachRadius => shape != null ? 0f : radius;

    public float EdgeDistance(Vector3 from)
    {
        Vector3 point = GetApproachPoint(from);
        Vector3 delta = point - from;
        delta.y = 0f;
        // Example: no shape, radius 0.5 and a ground point 3 away gives 2.5; inside the radius the
        // result goes negative.
        return delta.magnitude - ApproachRadius;
    }

    public static Targetable FindNearest(Vector3 position, bool includeOnlyWhenBlocking = true)
    {
        Targetable best = null;
        float bestDistance = float.MaxValue;

        foreach (Targetable target in all)
        {
            // Dead targets are always skipped; OnlyWhenBlocking targets are skipped only when the
            // caller passes false.
            if (target.Health.IsDead || (!includeOnlyWhenBlocking && target.OnlyWhenBlocking))
            {
                continue;
            }

            Vector3 point = target.GetApproachPoint(position);
            Vector3 delta = point - position;
            delta.y = 0f;
            // Unlike EdgeDistance, no radius is subtracted; a target at 4 with penalty 3 scores 7
            // and loses to one at 6 with none.
            float distance = delta.magnitude + target.targetPenalty;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = target;
            }
        }

        return best;
    }

    public static Targetable FindNearestBlocker(Vector3 point, float maxDistance)
    {
        Targetable best = null;
        float bestDistance = maxDistance;

        foreach (Targetable target in all)
        {
            if (target.Health.IsDead || !target.BlocksPath)
            {
                continue;
            }

            float distance = target.EdgeDistance(point);
            // Using <= lets a target exactly at maxDistance qualify, and on ties the later target
            // in the list wins.
            if (distance <= bestDistance)
            {
                bestDistance = distance;
                best = target;
            }
        }

        return best;
    }
}

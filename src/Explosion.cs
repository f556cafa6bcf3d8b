/*
 * Applies area damage around a blast point, falling off linearly from centre to edge. Detonate is
 * the local path: it broadcasts the blast when online, spawns the effect, scorch mark and camera
 * shake, then fills the shared static distances table through CollectTargets and damages each
 * entry. PlayRemote replays a broadcast blast with the same visuals but damages only breakable
 * walls, and BroadcastVisual sends a broadcast carrying zero damage. The distances table is
 * cleared before collection and again after Detonate's damage loop.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Explosion
{
    public static void PlayRemote(Vector3 center, float radius, float centerDamage, float edgeDamage)
    {
        // With no ExtraContent instance or no prefab, no effect is spawned, but the scorch mark,
        // shake and wall damage still happen.
        ExplosionEffect prefab = ExtraContent.Instance != null ? ExtraContent.Instance.ExplosionEffect : null;
        if (prefab != null)
            Object.Instantiate(prefab, center, Quaternion.identity).SetRadius(radius);
        GroundMarks.Scorch(center, radius);

        TopDownCamera cam = Object.FindFirstObjectByType<TopDownCamera>();
        if (cam != null)
            cam.AddShake(0.5f);

        // Broadcasts from BroadcastVisual and from zombie-only detonations carry zero damage, so
        // they stop here with visuals only.
        if (centerDamage <= 0f)
            return;

        var walls = new Dictionary<BreakableWall, float>();
        foreach (Collider c in Physics.OverlapSphere(center, radius, ~0, QueryTriggerInteraction.Ignore))
        {
            BreakableWall wall = c.GetComponentInParent<BreakableWall>();
            if (wall == null)
                continue;
            // Measures to the nearest point of the collider, so a long wall is hit at full
            // strength near its surface. A wall with several colliders keeps its nearest distance
            // and is hit once, as in Detonate.
            float distance = Vector3.Distance(center, ClosestPoint(c, center));
            if (!walls.TryGetValue(wall, out float existing) || distance < existing)
                walls[wall] = distance;
        }
        // Example: radius 3.15, centre 150, edge 50, nearest wall point 1.575 away gives t = 0.5
        // and 100 damage.
        foreach (KeyValuePair<BreakableWall, float> entry in walls)
            entry.Key.GetComponent<Health>().TakeDamage(
                Mathf.Lerp(centerDamage, edgeDamage, Mathf.Clamp01(entry.Value / radius)));
    }

    public static void BroadcastVisual(Vector3 center, float radius)
    {
        if (Net.IsOnline && NetGame.Instance != null)
            NetGame.Instance.Actors.BroadcastExplosion(center, radius, 0f, 0f);
    }

    private static readonly Dictionary<Health, float> distances = new Dictionary<Health, float>();

    /// <summary>
    /// When zombiesOnly is set, only zombies are damaged, and the broadcast carries zero damage so
    /// remote copies show the blast without hitting walls.
    /// </summary>
    public static void Detonate(Vector3 center, ExplosivesConfig.BlastSettings blast, ExplosionEffect effectPrefab, bool zombiesOnly = false, bool spareTurrets = false)
    {
        // While NetMute is active, nothing happens at all: no broadcast, visuals or damage.
        if (NetMute.Active)
            return;

        if (Net.IsOnline && NetGame.Instance != null)
        {
            if (zombiesOnly)
                NetGame.Instance.Actors.BroadcastExplosion(center, blast.Radius, 0f, 0f);
            else
                NetGame.Instance.Actors.BroadcastExplosion(center, blast.Radius, blast.CenterDamage,
                    blast.EdgeDamage);
        }

        if (effectPrefab != null)
            Object.Instantiate(effectPrefab, center, Quaternion.identity).SetRadius(blast.Radius);
        GroundMarks.Scorch(center, blast.Radius);

        TopDownCamera cam = Object.FindFirstObjectByType<TopDownCamera>();
        if (cam != null)
            cam.AddShake(0.5f);

        CollectTargets(center, blast.Radius, zombiesOnly);
        foreach (KeyValuePair<Health, float> entry in distances)
        {
            Health health = entry.Key;
            // An entry may already be destroyed or dead when its turn comes; Unity's null check
            // covers destroyed objects.
            if (health == null || health.IsDead)
                continue;
            if (spareTurrets && health.GetComponentInParent<Turret>() != null)
                continue;

            // Example with the grenade blast (radius 3.15, 150 to 50): a target 1.575 away gets t
            // = 0.5 and 100 damage; at 3.15 or beyond it gets 50.
            float t = Mathf.Clamp01(entry.Value / blast.Radius);
            float damage = Mathf.Lerp(blast.CenterDamage, blast.EdgeDamage, t);

            Zombie zombie = health.GetComponent<Zombie>();
            if (zombie != null)
            {
                Vector3 away = zombie.transform.position - center;
                away.y = 0f;
                // A zombie standing exactly on the centre has no push direction, so it gets damage
                // without knockback.
                if (away.sqrMagnitude > 0.001f)
                    zombie.ApplyKnockback(away.normalized, 1f, true);
            }

            health.TakeDamage(damage);
        }
        // Cleared afterwards so the static table holds no references between blasts.
        distances.Clear();
    }

    /// <summary>
    /// Zombies are measured from their transform position, other targets from the nearest point of
    /// each collider; both use an inclusive radius.
    /// </summary>
    private static void CollectTargets(Vector3 center, float radius, bool zombiesOnly)
    {
        distances.Clear();
        foreach (Zombie zombie in new List<Zombie>(Zombie.All))
        {
            if (zombie == null)
                continue;
            float distance = Vector3.Distance(center, zombie.transform.position);
            if (distance <= radius)
                distances[zombie.Health] = distance;
        }
        if (zombiesOnly)
            return;
        foreach (Collider c in Physics.OverlapSphere(center, radius, ~0, QueryTriggerInteraction.Ignore))
        {
            Health health = c.GetComponentInParent<Health>();
            // Zombies are skipped here because the first loop already measured them by position.
            if (health == null || health.GetComponent<Zombie>() != null)
                continue;
            float distance = Vector3.Distance(center, ClosestPoint(c, center));
            // A Health spread over several colliders keeps its nearest distance, so it is damaged
            // once.
            if (!distances.TryGetValue(health, out float existing) || distance < existing)
                distances[health] = distance;
        }
    }

    private static Vector3 ClosestPoint(Collider collider, Vector3 point)
    {
        // Collider.ClosestPoint does not support non-convex mesh colliders, so their axis-aligned
        // bounds are used instead, which can be nearer than the real surface.
        if (collider is MeshCollider mesh && !mesh.convex)
            return collider.bounds.ClosestPoint(point);
        return collider.ClosestPoint(point);
    }
}

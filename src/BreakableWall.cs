/*
 * A breakable wall that keeps agents out through a NavMeshObstacle until its Health reports death.
 * On death, Break hides every child renderer, turns off the collider and obstacle, and, unless the
 * break is marked silent, plays a sound. It then scatters physics cubes inside the collider's
 * bounds, and a coroutine freezes them after chunkSettleTime. RestoreHealth is the outside entry
 * point: a positive value sets health, while zero or less kills the wall through the silent path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(Health))]
public class BreakableWall : MonoBehaviour
{
    [SerializeField] private BoxCollider bodyCollider;
    [SerializeField] private NavMeshObstacle obstacle;
    [Header("Parçalar")]
    [SerializeField] private Material chunkMaterial;
    [SerializeField] private int chunkCount = 10;
    [SerializeField] private Vector2 chunkSize = new(0.12f, 0.32f);
    [SerializeField] private float chunkSpeed = 2.5f;
    [SerializeField] private float chunkSettleTime = 2.5f;

    /// <summary>
    /// Fixed layer index given to every chunk. It is not looked up by name.
    /// </summary>
    private const int CorpseLayer = 11;
    private Health health;
    private Renderer[] renderers;
    /// <summary>
    /// Set only for the duration of the ForceKill call in RestoreHealth, so only a Break that runs
    /// inside that call skips the sound.
    /// </summary>
    private bool silentBreak;

    private void Awake()
    {
        health = GetComponent<Health>();
        renderers = GetComponentsInChildren<Renderer>();
        health.Died += Break;
        // Switched on at startup so the wall blocks navigation from the first frame.
        // SetIntact(false) is what clears it again.
        obstacle.enabled = true;
    }

    public Health Health => health;

    public void RestoreHealth(float value)
    {
        // Zero or a negative value does not set health; it routes to a kill instead.
        if (value > 0) health.SetCurrentHealth(value);
        else
        {
            silentBreak = true;
            health.ForceKill();
            silentBreak = false;
        }
    }

    private void Break()
    {
        SetIntact(false);
        if (!silentBreak)
            Sfx.At("barricade_break", transform.position, 0.8f, 4, 0.03f, 0.06f);
        SpawnChunks();
    }

    private void SetIntact(bool intact)
    {
        foreach (Renderer rend in renderers) rend.enabled = intact;
        bodyCollider.enabled = intact;
        obstacle.enabled = intact;
    }

    private void SpawnChunks()
    {
        // World-space box of the wall's collider, read before any chunk exists. Each chunk spawns
        // at a uniformly random point inside it.
        Bounds bounds = bodyCollider.bounds;
        var bodies = new List<Rigidbody>(chunkCount);
        for (int i = 0; i < chunkCount; i++)
        {
            GameObject c = GameObject.CreatePrimitive(PrimitiveType.Cube);
            c.name = "WallChunk";
            c.layer = CorpseLayer;
            c.transform.SetParent(transform);
            c.transform.position = new Vector3(
                Random.Range(bounds.min.x, bounds.max.x),
                Random.Range(bounds.min.y, bounds.max.y),
                Random.Range(bounds.min.z, bounds.max.z));
            c.transform.rotation = Random.rotation;
            // Uniform cube scale picked between the two vector components, e.g. 0.12 to 0.32 by
            // default.
            c.transform.localScale = Vector3.one * Random.Range(chunkSize.x, chunkSize.y);
            c.GetComponent<Renderer>().sharedMaterial = chunkMaterial;
            var rb = c.AddComponent<Rigidbody>();
            rb.maxDepenetrationVelocity = 1f;
            // The insideUnitSphere y component lies in -1..1, so after adding up it lies in 0..2.
            // With chunkSpeed 2.5, every chunk starts moving upward at 0 to 5 units per second.
            rb.linearVelocity = (Random.insideUnitSphere + Vector3.up) * chunkSpeed;
            rb.angularVelocity = Random.insideUnitSphere * 10f;
            bodies.Add(rb);
        }
        StartCoroutine(SettleChunks(bodies));
    }

    private IEnumerator SettleChunks(List<Rigidbody> bodies)
    {
        yield return new WaitForSeconds(chunkSettleTime);
        foreach (Rigidbody rb in bodies)
        {
            // Skips chunks destroyed during the wait. The survivors become kinematic with no
            // collider, so they stop costing physics but stay visible.
            if (rb == null) continue;
            rb.isKinematic = true;
            rb.GetComponent<Collider>().enabled = false;
        }
    }
}

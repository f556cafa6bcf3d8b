using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// One dismembered limb from Dismemberment: its own Rigidbody + box collider
// so it tumbles and rests on its own, frozen after a settle time. It holds
// the piece meshes baked by Dismemberment — usually one piece, several when
// the limb spans more than one renderer — and frees the meshes when destroyed.
public class SeveredLimb : MonoBehaviour
{
    /// <summary>
    /// All live limbs, added in Awake and removed in OnDestroy. Its count caps new severs in
    /// Dismemberment.
    /// </summary>
    static readonly List<SeveredLimb> active = new List<SeveredLimb>();
    const float SinkDepth = 1.2f;

    readonly List<Mesh> meshes = new List<Mesh>();
    Rigidbody body;
    Collider boxCollider;

    public static int ActiveCount => active.Count;

    void Awake()
    {
        active.Add(this);
        CollectMesh(gameObject);
    }

    void CollectMesh(GameObject piece)
    {
        MeshFilter filter = piece.GetComponent<MeshFilter>();
        if (filter != null && filter.sharedMesh != null) meshes.Add(filter.sharedMesh);
    }

    public void AddChildPiece(GameObject piece)
    {
        // World position stays, so the child keeps its baked pose under the root.
        piece.transform.SetParent(transform, true);
        CollectMesh(piece);
    }

    public void Launch(Vector3 velocity, float settleTime)
    {
        int layer = LayerMask.NameToLayer("Corpse");
        if (layer >= 0) gameObject.layer = layer;

        boxCollider = gameObject.AddComponent<BoxCollider>();   // sized to the piece's mesh bounds

        body = gameObject.AddComponent<Rigidbody>();
        body.mass = 4f;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        // A piece spawned overlapping the corpse or ground is pushed out at up to 3 m/s instead of
        // being flung.
        body.maxDepenetrationVelocity = 3f;
        body.linearVelocity = velocity;
        body.angularVelocity = Random.onUnitSphere * Random.Range(4f, 10f);
        StartCoroutine(FreezeAfter(settleTime));
    }

    IEnumerator FreezeAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Freeze();
    }

    void Freeze()
    {
        if (body != null)
        {
            body.interpolation = RigidbodyInterpolation.None;
            body.isKinematic = true;
        }
        // A resting limb's collider is switched off so it no longer blocks anything.
        if (boxCollider != null) boxCollider.enabled = false;
    }

    public static void SinkAll(float duration)
    {
        // Sink does not change the active list, since Destroy takes effect later, so iterating it
        // here is not disturbed.
        foreach (SeveredLimb limb in active) limb.Sink(duration);
    }

    void Sink(float duration)
    {
        // Cancels a pending FreezeAfter so it cannot fire mid-sink. Freezing first stops physics
        // from fighting the scripted descent.
        StopAllCoroutines();
        Freeze();
        // A floor of 0.01 s keeps the division in SinkRoutine defined when duration is 0.
        StartCoroutine(SinkRoutine(Mathf.Max(duration, 0.01f)));
    }

    IEnumerator SinkRoutine(float duration)
    {
        Vector3 start = transform.position;
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            // Linear descent: halfway through, the limb is 0.6 below where it started.
            transform.position = start + Vector3.down * (SinkDepth * t / duration);
            yield return null;
        }
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        active.Remove(this);
        // These meshes are built at runtime for this limb, so they are destroyed with it.
        foreach (Mesh mesh in meshes)
            if (mesh != null) Destroy(mesh);
    }
}

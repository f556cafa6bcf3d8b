/*
 * Chooses one model variant and destroys the others, then drives the chosen Animator from Zombie
 * and Health events and from movement speed. A one-shot static NextVariant can override the random
 * choice. On death it tries the ragdoll, falling back to a death animation, and always schedules a
 * freeze when a ragdoll component exists. When the corpse is being removed, it freezes the ragdoll
 * and sinks the model.
 */
using System.Collections;
using UnityEngine;

[DefaultExecutionOrder(-10)]
[RequireComponent(typeof(Zombie))]
public class ZombieVisual : MonoBehaviour
{
    private static readonly int SpeedId = Animator.StringToHash("Speed");
    private static readonly int WalkSpeedId = Animator.StringToHash("WalkSpeed");
    private static readonly int AttackId = Animator.StringToHash("Attack");
    private static readonly int HitId = Animator.StringToHash("Hit");
    private static readonly int DieId = Animator.StringToHash("Die");
    private static readonly int DeathIndexId = Animator.StringToHash("DeathIndex");

    [SerializeField] private GameObject[] variants;
    [SerializeField] private float walkAnimSpeed = 0.9f;
    [SerializeField] private float maxWalkAnimMultiplier = 2.5f;
    [SerializeField] private float hitReactionCooldown = 0.6f;
    [SerializeField] private float corpseSinkDepth = 1.2f;

    private Animator animator;
    private UnityEngine.AI.NavMeshAgent agent;
    private Zombie zombie;
    private ZombieRagdoll ragdoll;
    private GameObject model;
    private float nextHitReactionTime;

    public int VariantCount => variants.Length;
    public int Variant { get; private set; }
    public Transform Model => model.transform;
    /// <summary>
    /// One-shot override read in Awake and reset to -1 straight after, so it affects a single
    /// spawn. A value outside the variant range falls back to a random choice.
    /// </summary>
    public static int NextVariant = -1;

    private void Awake()
    {
        agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        int index = NextVariant >= 0 && NextVariant < variants.Length
            ? NextVariant : Random.Range(0, variants.Length);
        NextVariant = -1;
        Variant = index;
        for (int i = 0; i < variants.Length; i++)
            if (i == index) variants[i].SetActive(true);
            else Destroy(variants[i]);
        model = variants[index];
        animator = model.GetComponent<Animator>();
        ragdoll = GetComponent<ZombieRagdoll>();
        zombie = GetComponent<Zombie>();
        zombie.Attacked += () => animator.SetTrigger(AttackId);
        zombie.CorpseRemoving += () => StartCoroutine(SinkCorpse());
        Health health = GetComponent<Health>();
        health.Damaged += OnDamaged;
        health.Died += OnDied;
    }

    private void Update()
    {
        bool replica = zombie != null && zombie.IsReplica;
        // Runs while the agent is enabled, or for a living replica whose speed comes from the
        // Zombie instead of the agent.
        if (!agent.enabled && !(replica && !zombie.Health.IsDead)) return;
        float speed = replica ? zombie.ReplicaSpeed : agent.velocity.magnitude;
        animator.SetFloat(SpeedId, speed);
        float walkBase = walkAnimSpeed * animator.humanScale;
        // Example: walkAnimSpeed 0.9, humanScale 1 and speed 1.8 give a playback multiplier of
        // 2.0, clamped to the range 0.5 to 2.5.
        animator.SetFloat(WalkSpeedId, Mathf.Clamp(speed / walkBase, 0.5f, maxWalkAnimMultiplier));
    }

    private void OnDamaged(float amount)
    {
        // At most one hit reaction per cooldown window, so rapid damage does not restart the
        // trigger each time.
        if (Time.time < nextHitReactionTime) return;
        nextHitReactionTime = Time.time + hitReactionCooldown;
        animator.SetTrigger(HitId);
    }

    private void OnDied()
    {
        foreach (SkinnedMeshRenderer mesh in model.GetComponentsInChildren<SkinnedMeshRenderer>())
            mesh.updateWhenOffscreen = true;
        if (ragdoll == null || !ragdoll.TryActivate(animator, zombie.LastHitDirection, zombie.LastHitExplosive))
        {
            if (animator.layerCount > 1) animator.SetLayerWeight(1, 0);
            // The integer Random.Range excludes its upper bound, so the index is 0 or 1.
            animator.SetInteger(DeathIndexId, Random.Range(0, 2));
            animator.SetTrigger(DieId);
        }
        else if (zombie.LastHitHeavy) Dismemberment.TrySever(zombie, ragdoll, animator, model, zombie.LastHitExplosive);
        // Let the body be thrown around, then freeze it so dozens of corpses stay cheap.
        if (ragdoll != null) StartCoroutine(FreezeRagdollWhenSettled());
    }

    private IEnumerator FreezeRagdollWhenSettled()
    {
        yield return new WaitForSeconds(zombie.CorpseSettleTime);
        ragdoll.Freeze();
    }

    private IEnumerator SinkCorpse()
    {
        // Freezing first keeps physics from fighting the move. The model then drops linearly, e.g.
        // a depth of 1.2 over 2 seconds is 0.6 down after 1 second. The duration is floored at
        // 0.01 so the division never hits zero.
        if (ragdoll != null) ragdoll.Freeze();
        Vector3 start = model.transform.position;
        float duration = Mathf.Max(zombie.CorpseSinkDuration, 0.01f);
        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            model.transform.position = start + Vector3.down * (corpseSinkDepth * t / duration);
            yield return null;
        }
    }
}

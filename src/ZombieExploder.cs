using System.Collections;
using UnityEngine;

/// <summary>
/// Patlayan zombi: hedefi menzile girince fitilini ateşler, şişip kırmızı yanıp söner,
/// sonra kendini öldürüp patlar. Başka sebepten ölürse de kısa bir gecikmeyle patlar;
/// patlamalar birbirini zincirleyebilir.
/// </summary>
[DefaultExecutionOrder(-20)]
[RequireComponent(typeof(Zombie))]
public class ZombieExploder : MonoBehaviour
{
    /// <summary> Patlama yalnızca zombilere mi zarar verir </summary>
    public bool ZombiesOnly { get; set; } 
    private Zombie zombie;
    private Health health;
    private Coroutine fuse;
    private Transform model;
    private Vector3 modelScale;
    private Renderer[] renderers;
    private MaterialPropertyBlock block;

    /// <summary> Fitil yanmadan öldüyse patlamadan önce bu kadar bekler. </summary>
    [SerializeField] private float delay = 0.25f;

    [Header("Hedefe ulaşınca")]
    [SerializeField] private float fuseTime = 1f;
    [SerializeField] private float swellScale = 1.2f;
    [SerializeField] private float blinkRate = 7f;
    [SerializeField] private Color fuseColor = new Color(1f, 0.15f, 0.05f);

    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

    private void Awake()
    {
        zombie = GetComponent<Zombie>();
        health = GetComponent<Health>();
        health.Died += OnDied;
    }

    /// <summary> Hedef menzile girince fitili ateşler </summary>
    private void Update()
    {
        // fuse is never set back to null, so the fuse can start at most once per zombie.
        if (fuse == null && !health.IsDead && zombie.TargetInReach)
            fuse = StartCoroutine(BurnFuse());
    }

    /// <summary> Fitil: gövde şişer ve kırmızı yanıp söner </summary>
    private IEnumerator BurnFuse()
    {
        Sfx.Zombie("zmb_exploder_fuse", transform.position, 0.6f, Sfx.ZombiePriority.Attack, cooldown: 0.1f, pitchAmount: 0.12f);

        // Şişirilecek gövde ZombieVisual'dan alınır
        model = GetComponent<ZombieVisual>().Model;
        modelScale = model.localScale;
        renderers = model.GetComponentsInChildren<Renderer>();
        block = new MaterialPropertyBlock();
        block.SetColor(BaseColorId, fuseColor);

        // With fuseTime 1 and swellScale 1.2 the body is 1.1 times its size at t = 0.5; a
        // blinkRate of 7 gives seven flashes per second, each lit for half its cycle.
        for (float t = 0f; t < fuseTime; t += Time.deltaTime)
        {
            model.localScale = modelScale * Mathf.Lerp(1f, swellScale, t / fuseTime);
            SetBlink(Mathf.Repeat(t * blinkRate, 1f) < 0.5f);
            yield return null;
        }

        // Kendi patlaması para ve puan vermez.
        zombie.SetRewards(0, 0);
        zombie.RecordHit(-transform.forward, true); // Ölüm patlama sayılsın
        // Damage equal to the remaining health kills it, and OnDied runs while fuse is still set.
        health.TakeDamage(health.CurrentHealth);
    }

    private void SetBlink(bool on)
    {
        foreach (var renderer in renderers)
            if (renderer != null)
                renderer.SetPropertyBlock(on ? block : null);
    }

    /// <summary> Ölünce patlamayı başlatır </summary>
    private void OnDied()
    {
        // This is also true when the fuse coroutine itself caused the death.
        bool burned = fuse != null; //fuse ateşlenmiş mi?
    
        if (burned)
        {
            StopCoroutine(fuse);
            model.localScale = modelScale;
            SetBlink(false);
        }

        // Only Update stops here; the Detonate coroutine started below keeps running.
        enabled = false; // Zincirleme patlamalarda engelleme
        StartCoroutine(Detonate(burned));
    }

    private IEnumerator Detonate(bool fuseBurned)
    {
        // After a full fuse the blast comes one frame later; otherwise the fuse sound plays and
        // the blast waits delay seconds.
        if (fuseBurned)
            yield return null; 
    
        else
        {
            Sfx.Zombie("zmb_exploder_fuse", transform.position, 0.6f, Sfx.ZombiePriority.Attack, cooldown: 0.1f, pitchAmount: 0.12f);
            yield return new WaitForSeconds(delay);
        }

        var extra = ExtraContent.Instance;
    
        // The blast is only applied where Net.IsReplica is false.
        if (!Net.IsReplica)
            Explosion.Detonate(transform.position + Vector3.up * 0.5f, extra.ExploderBlast, extra.ExplosionEffect,
                ZombiesOnly, false);
    }
}

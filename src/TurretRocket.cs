using UnityEngine;

// Roket taretinin ve roketatarcı askerin roketi: nişan noktasına düz uçar, orada patlar.
// Patlama verilmezse ExtraContent'teki roket patlaması kullanılır.
public class TurretRocket : MonoBehaviour
{
    [SerializeField] private float speed = 20f;

    private Vector3 target;
    private ExplosivesConfig.BlastSettings blast;
    private bool zombiesOnly;
    private Zombie bonusTarget;
    private float bonusDamage;
    private bool visualOnly;
    private bool launched;

    /// <summary>
    /// The turret's rocket: the ExtraContent rocket blast, which hurts everyone in its radius.
    /// </summary>
    public void Launch(Vector3 aim)
    {
        Launch(aim, null, false, null, 0f);
    }

    /// <summary>
    /// A null blast falls back to ExtraContent's rocket blast. bonusTarget takes bonusDamage on top
    /// of the blast when it is still inside the blast radius on impact.
    /// </summary>
    public void Launch(Vector3 aim, ExplosivesConfig.BlastSettings blastSettings, bool onlyZombies,
        Zombie bonus, float bonusAmount)
    {
        target = aim;
        blast = blastSettings ?? ExtraContent.Instance.RocketBlast;
        zombiesOnly = onlyZombies;
        bonusTarget = bonus;
        bonusDamage = bonusAmount;
        // A rocket fired by a mirrored turret or soldier under NetMute only flies; the owner's own
        // rocket deals the damage and sends the blast to everyone.
        visualOnly = NetMute.Active;
        launched = true;
    }

    private void Update()
    {
        if (!launched)
        {
            return;
        }

        Vector3 toTarget = target - transform.position;
        // The rocket turns along its path; on the last frame there is no direction left, so the
        // rotation is kept.
        if (toTarget.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(toTarget);
        }
        transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);

        if (transform.position == target)
        {
            Explode();
        }
    }

    private void Explode()
    {
        launched = false;
        if (!visualOnly)
        {
            Explosion.Detonate(target, blast, ExtraContent.Instance.ExplosionEffect, zombiesOnly);
            // Measured from the zombie's pivot, as the blast measures zombies. A target killed by
            // the blast itself takes no bonus.
            if (bonusTarget != null && bonusDamage > 0f && !bonusTarget.Health.IsDead
                && Vector3.Distance(target, bonusTarget.transform.position) <= blast.Radius)
            {
                bonusTarget.Health.TakeDamage(bonusDamage);
            }
        }
        Destroy(gameObject);
    }
}

/*
 * Asset holding tuning values for hand grenades, launcher shells and the basic mine, exposed as
 * read-only properties over serialized fields. BlastSettings bundles a radius with centre and edge
 * damage, which Explosion.Detonate interpolates linearly over the radius.
 */
using UnityEngine;

// Tüm patlayıcı ve fırlatma sabitleri burada; denge değerleri tek dosyadan ayarlansın
[CreateAssetMenu(fileName = "ExplosivesConfig", menuName = "Holdout/Explosives Config")]
public class ExplosivesConfig : ScriptableObject
{
    /// <summary>
    /// Serializable so the inspector edits it nested inside the asset; values saved on the asset
    /// replace the constructor defaults.
    /// </summary>
    [System.Serializable]
    public class BlastSettings
    {
        public float Radius => radius;
        public float CenterDamage => centerDamage;
        public float EdgeDamage => edgeDamage;

        [SerializeField] private float radius = 4f;
        [SerializeField] private float centerDamage = 100f;
        [SerializeField] private float edgeDamage = 40f;

        public BlastSettings(float radius, float centerDamage, float edgeDamage)
        {
            this.radius = radius;
            this.centerDamage = centerDamage;
            this.edgeDamage = edgeDamage;
        }
    }

    public float GrenadeFuse => grenadeFuse;
    public float GrenadeThrowRange => grenadeThrowRange;
    /// <summary>
    /// The grenade lands after this time but only explodes at the fuse, so with 0.7 and 2.5 it
    /// rests on the ground for 1.8 seconds.
    /// </summary>
    public float GrenadeFlightTime => grenadeFlightTime;
    public float GrenadeThrowCooldown => grenadeThrowCooldown;
    public int StartGrenades => startGrenades;
    public int MaxGrenades => maxGrenades;
    public BlastSettings GrenadeBlast => grenadeBlast;

    public float LauncherSpeed => launcherSpeed;
    public float LauncherRange => launcherRange;
    public float LauncherCooldown => launcherCooldown;

    public float MineTriggerRadius => mineTriggerRadius;
    public BlastSettings MineBlast => mineBlast;

    [Header("El bombası")]
    [Tooltip("Atıldıktan kaç saniye sonra patlar")]
    [SerializeField] private float grenadeFuse = 2.5f;
    [Tooltip("Oyuncudan imleç noktasına en fazla bu kadar uzağa atılır")]
    [SerializeField] private float grenadeThrowRange = 12f;
    [Tooltip("Havada kalma süresi (saniye)")]
    [SerializeField] private float grenadeFlightTime = 0.7f;
    [SerializeField] private float grenadeThrowCooldown = 0.5f;
    [SerializeField] private int startGrenades = 2;
    /// <summary>
    /// GrenadeThrower starts with startGrenades and refuses AddGrenade once the count reaches
    /// maxGrenades.
    /// </summary>
    [SerializeField] private int maxGrenades = 6;
    /// <summary>
    /// Both Grenade and LauncherGrenade detonate with this blast.
    /// </summary>
    [SerializeField] private BlastSettings grenadeBlast = new BlastSettings(3.15f, 150f, 50f);

    [Header("Tüfek bombası (sağ tık; stok ve patlama el bombasıyla ortak)")]
    [SerializeField] private float launcherSpeed = 28f;
    [Tooltip("İmleç oyuncudan bundan uzaktaysa bomba aynı yönde bu mesafeye düşer")]
    [SerializeField] private float launcherRange = 20f;
    [SerializeField] private float launcherCooldown = 0.8f;

    [Header("Mayın")]
    [Tooltip("Bir zombi mayına bu kadar yaklaşınca mayın patlar")]
    [SerializeField] private float mineTriggerRadius = 1.2f;
    /// <summary>
    /// Used only by Impact mines; the other mine kinds take their blasts from ExtraContent.
    /// </summary>
    [SerializeField] private BlastSettings mineBlast = new BlastSettings(2.8f, 200f, 80f);
}

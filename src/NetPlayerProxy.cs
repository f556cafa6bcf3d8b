/*
 * Shows a remote player as a stripped copy of the soldier prefab that follows state received over
 * the network. Create clones the prefab under an inactive holder, reads weapon data from its
 * PlayerWeapon, and removes every script except Health and Targetable, plus the
 * CharacterController and audio listeners. It then adds this component with that data, a capsule
 * collider and a name label. ApplyState is called for each incoming state: it stores target pose,
 * health, shown view model, visibility and animator values. Update eases the transform toward
 * those targets every frame. PlayShot spawns visual-only bullets from the muzzle of the given
 * view.
 */
using Unity.Netcode;
using TMPro;
using UnityEngine;

/// <summary>
/// Uzak oyuncunun ekrandaki kopyası. Gelen durum paketlerine göre konumunu ve dönüşünü
/// yumuşakça izler, animasyonunu ve atışlarını gösterir.
/// </summary>
public class NetPlayerProxy : MonoBehaviour
{
    /// <summary>
    /// Only the root object is moved to layer 10, which is the object that gets the capsule
    /// collider.
    /// </summary>
    const int SoldierLayer = 10;

    static readonly int SpeedId = Animator.StringToHash("Speed");
    static readonly int RunSpeedId = Animator.StringToHash("RunSpeed");
    /// <summary>
    /// Speed divided by this gives the RunSpeed multiplier, clamped to 0.6–1.6: speed 3 gives 0.5,
    /// raised to 0.6; speed 12 gives 2, lowered to 1.6.
    /// </summary>
    const float RunAnimSpeed = 6f;
    static readonly int FiringId = Animator.StringToHash("Firing");

    public ulong OwnerId { get; private set; }
    public Health Health { get; private set; }
    /// <summary>
    /// Unscaled time of the last ApplyState, so it is unaffected by Time.timeScale.
    /// </summary>
    public float LastStateTime { get; private set; }

    Animator animator;
    /// <summary>
    /// models, muzzles and weapons share one view index, taken from PlayerWeapon in Create.
    /// </summary>
    GameObject[] models;
    Transform[] muzzles;
    WeaponData[] weapons;
    Bullet defaultBullet;
    LayerMask hitMask;
    Renderer[] renderers;
    /// <summary>
    /// Non-null only between hiding the copy at death and showing it again at revival.
    /// </summary>
    bool[] shownBeforeDeath;

    Vector3 targetPosition;
    Quaternion targetRotation;
    float speed;
    /// <summary>
    /// Starts at -1 so the first valid view always switches the models.
    /// </summary>
    int shownView = -1;

    Transform label;
    TextMeshPro labelText;

    /// <summary>
    /// Asker prefabının kapalı bir kabuk içinde kopyasını çıkarır, silah bilgilerini alır,
    /// Health ve Targetable dışındaki betikleri söker ve kopyayı sahne köküne taşır.
    /// </summary>
    public static NetPlayerProxy Create(GameObject source, ulong owner)
    {
        GameObject holder = new GameObject("ProxyHolder");
        holder.SetActive(false);
        // The holder is inactive, so the clone is inactive in the hierarchy and its components get
        // no Awake while they are being stripped.
        GameObject instance = Object.Instantiate(source, holder.transform);
        instance.name = $"Oyuncu_{owner}";

        // Weapon data is copied out first because the loop below destroys PlayerWeapon.
        PlayerWeapon weapon = instance.GetComponent<PlayerWeapon>();
        WeaponData[] kit = new WeaponData[weapon.ViewModels.Length];
        for (int i = 0; i < kit.Length; i++)
            kit[i] = weapon.ViewWeapon(i);
        GameObject[] viewModels = weapon.ViewModels;
        Transform[] barrels = weapon.ViewMuzzles;
        Bullet bullet = weapon.DefaultBullet;
        LayerMask mask = weapon.HitMask;

        // Health ve Targetable dışındaki bütün betikler iki geçişte kaldırılır.
        for (int pass = 0; pass < 2; pass++)
        {
            // Includes inactive children, and walks the array from the end.
            MonoBehaviour[] all = instance.GetComponentsInChildren<MonoBehaviour>(true);
            for (int i = all.Length - 1; i >= 0; i--)
            {
                if (all[i] is Health || all[i] is Targetable) continue;
                Object.DestroyImmediate(all[i]);
            }
        }

        // CharacterController is not a MonoBehaviour, so the loop above leaves it; it is removed
        // separately because the proxy moves through its transform in Update.
        Object.DestroyImmediate(instance.GetComponent<CharacterController>());
        // Kopyada ses dinleyicisi kalmamalı.
        foreach (AudioListener l in instance.GetComponentsInChildren<AudioListener>(true))
            Object.DestroyImmediate(l);

        // On the inactive copy, this component's Awake waits until activation, so the fields set
        // below are already present when it runs.
        NetPlayerProxy proxy = instance.AddComponent<NetPlayerProxy>();
        proxy.OwnerId = owner;
        proxy.models = viewModels;
        proxy.muzzles = barrels;
        proxy.weapons = kit;
        proxy.defaultBullet = bullet;
        proxy.hitMask = mask;

        instance.layer = SoldierLayer;
        // A 1.8-unit capsule centred at 0.9 spans from the root's feet to the top of the head.
        CapsuleCollider capsule = instance.AddComponent<CapsuleCollider>();
        capsule.center = Vector3.up * 0.9f;
        capsule.radius = 0.45f;
        capsule.height = 1.8f;

        // Kopya sahne köküne alınır.
        instance.transform.SetParent(null, true);

        // Geçici kabuk yok edilir.
        Destroy(holder);

        proxy.AddLabel(owner);
        return proxy;
    }

    void Awake()
    {
        // Animator and renderers are looked up once; the renderers, including inactive ones, are
        // the set that SetVisible toggles.
        animator = GetComponentInChildren<Animator>();
        renderers = GetComponentsInChildren<Renderer>(true);
        Health = GetComponent<Health>();
        // Targets start at the current pose, so Update does not drift the copy anywhere before the
        // first state arrives.
        targetPosition = transform.position;
        targetRotation = transform.rotation;
    }

    /// <summary>
    /// Karakterin başının üstünde oyuncunun adını gösteren etiket. Her karede kameraya döner.
    /// </summary>
    void AddLabel(ulong owner)
    {
        GameObject labelObject = new GameObject("Etiket");
        TextMeshPro text = labelObject.AddComponent<TextMeshPro>();
        label = labelObject.transform;
        label.SetParent(transform, false);
        // The label sits 2.3 units up, just above the 1.8-unit capsule.
        label.localPosition = Vector3.up * 2.3f;
        // Sahnedeki bir arayüz metninin fontu kullanılır.
        TMP_Text any = Object.FindAnyObjectByType<TextMeshProUGUI>();
        // If no UI text exists in the scene, the label keeps TextMeshPro's default font.
        if (any != null) text.font = any.font;
        labelText = text;
        text.richText = false;
        // Without a session the fallback is one-based: owner 0 shows "OYUNCU 1".
        text.text = NetSession.Instance != null ? NetSession.Instance.NameOf(owner) : $"OYUNCU {owner + 1}";
        text.fontSize = 5;
        text.alignment = TextAlignmentOptions.Center;
        text.color = new Color(0.45f, 0.85f, 1f);
        text.rectTransform.sizeDelta = new Vector2(6, 1.5f);
    }

    public void SetName(string name)
    {
        // Ignored until AddLabel has created the label.
        if (labelText != null) labelText.text = name;
    }

    public void ApplyState(Vector3 position, float yaw, float newSpeed, bool firing, int view, float hp, float maxHp, bool dead)
    {
        // Read before SetNetworkState overwrites it, so the death and revival checks below compare
        // the previous state with the new one.
        bool wasDead = Health.IsDead;
        LastStateTime = Time.unscaledTime;
        targetPosition = position;
        targetRotation = Quaternion.Euler(0f, yaw, 0f);
        speed = newSpeed;
        Health.SetNetworkState(hp, maxHp, dead);
        // An out-of-range view is ignored and the previously shown model stays.
        if (view != shownView && view >= 0 && view < models.Length)
        {
            shownView = view;
            for (int i = 0; i < models.Length; i++)
                models[i].SetActive(i == view);
        }

        // Ölümde kopya gizlenir, dirilince önceki görünürlüğüne döner.
        if (wasDead != dead) SetVisible(!dead);

        // Dirilişte kopya doğrudan yeni konuma alınır.
        if (wasDead && !dead) transform.position = position;

        if (animator != null)
        {
            // The firing animation is suppressed while dead even if the packet says firing.
            animator.SetBool(FiringId, firing && !dead);
            animator.SetFloat(SpeedId, speed);
            animator.SetFloat(RunSpeedId, Mathf.Clamp(speed / RunAnimSpeed, 0.6f, 1.6f));
        }
    }

    void SetVisible(bool visible)
    {
        if (!visible)
        {
            // Records each renderer's current enabled state before turning it off.
            shownBeforeDeath = new bool[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] == null) continue;
                shownBeforeDeath[i] = renderers[i].enabled;
                renderers[i].enabled = false;
            }
            return;
        }

        // Showing without an earlier hide changes nothing.
        if (shownBeforeDeath == null) return;
        for (int i = 0; i < renderers.Length; i++)
        {
            // Only renderers that were on before hiding are turned back on, so ones already off,
            // such as hidden view models, stay off.
            if (renderers[i] != null && shownBeforeDeath[i])
                renderers[i].enabled = true;
        }
        shownBeforeDeath = null;
    }

    /// <summary>
    /// Uzak oyuncunun atışını yalnız görsel mermilerle gösterir.
    /// </summary>
    public void PlayShot(int view, Vector3 forward)
    {
        if (view < 0 || view >= weapons.Length) return;
        WeaponData weapon = weapons[view];
        // Non-projectile weapons produce no visual shot here.
        if (weapon.FireType != WeaponFireType.Projectile) return;

        Bullet prefab = weapon.BulletPrefab != null ? weapon.BulletPrefab : defaultBullet;
        for (int i = 0; i < weapon.Pellets; i++)
        {
            // Pellets spread evenly across SpreadAngle: 5 pellets at 20 degrees give t 0, 0.25,
            // 0.5, 0.75, 1, which is -10, -5, 0, 5 and 10 degrees; a single pellet uses t 0.5,
            // which is 0 degrees.
            float t = weapon.Pellets > 1 ? (float)i / (weapon.Pellets - 1) : 0.5f;
            float angle = Mathf.Lerp(-weapon.SpreadAngle * 0.5f, weapon.SpreadAngle * 0.5f, t);
            // Each pellet starts at the muzzle of the given view, turned around the vertical axis
            // from the forward direction.
            Bullet bullet = Instantiate(prefab, muzzles[view].position, Quaternion.LookRotation(forward) * Quaternion.Euler(0f, angle, 0f));
            bullet.Init(0f, hitMask, weapon.Range, weapon.PierceCount, 1f);
            bullet.MakeVisualOnly();
        }
    }

    void Update()
    {
        // Frame-rate independent easing: at 60 fps, dt ≈ 0.0167, exp(-0.25) ≈ 0.78, so the copy
        // closes about 22% of the remaining gap each frame.
        float factor = 1f - Mathf.Exp(-15f * Time.deltaTime);
        transform.position = Vector3.Lerp(transform.position, targetPosition, factor);
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, factor);

        // Copying the camera's rotation keeps the name text facing the screen.
        if (label != null && Camera.main != null)
            label.rotation = Camera.main.transform.rotation;
    }
}

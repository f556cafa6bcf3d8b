/*
 * Feeds the Animator from the controller's horizontal speed and from the weapon state each frame;
 * the firing flag is on only while fire is held with a non-melee weapon, no reload running, and
 * the game not paused.
 */
using UnityEngine;

/// <summary>
/// Karakterin animasyonu: hareket animasyonu (koşu/yürüme) hızla canlanıyor, ateş durumu
/// silahtan geliyor (yakın dövüş silahında ve şarjör değişirken kapalı).
/// </summary>
public class PlayerVisual : MonoBehaviour
{
    private static readonly int SpeedId = Animator.StringToHash("Speed");
    private static readonly int RunSpeedId = Animator.StringToHash("RunSpeed");
    private static readonly int FiringId = Animator.StringToHash("Firing");

    [SerializeField] private Animator animator;
    [SerializeField] private CharacterController controller;
    [SerializeField] private InputReader input;
    [SerializeField] private PlayerWeapon weapon;
    [SerializeField] private float runAnimSpeed = 6f;

    private void Update()
    {
        // Vertical speed is dropped, so falling or gravity does not count as walking.
        Vector3 horizontal = controller.velocity;
        horizontal.y = 0f;
        float speed = horizontal.magnitude;

        animator.SetFloat(SpeedId, speed);
        // Playback rate follows speed relative to runAnimSpeed: 9 m/s gives 1.5, while 3 m/s gives
        // 0.5, clamped up to 0.6.
        animator.SetFloat(RunSpeedId, Mathf.Clamp(speed / runAnimSpeed, 0.6f, 1.6f));

        bool shooting = weapon.CurrentWeapon.FireType != WeaponFireType.Melee;
        animator.SetBool(FiringId, shooting && input.IsFireHeld && !weapon.IsReloading && Time.timeScale > 0f);
    }
}

/*
 * Spins the barrels transform around its local Z axis while the minigun is equipped, fire is held
 * and no reload is running, ramping the spin up and down each frame instead of snapping.
 */
using UnityEngine;

/// <summary>
/// Minigun namlularını, ateş boyunca yavaşça hızlanıp
/// sonra yavaşlayan açısal hızla döndürür — ani geçiş yok.
/// </summary>
public class BarrelSpin : MonoBehaviour
{
    [SerializeField]
    private InputReader input;

    [SerializeField]
    private PlayerWeapon weapon;

    [SerializeField]
    private WeaponData minigun;

    [SerializeField]
    private Transform barrels;

    [SerializeField]
    private float maxSpeed = 1440f;

    [SerializeField]
    private float acceleration = 2400f;

    private float speed;

    private void Update()
    {
        bool spinning =
            weapon.CurrentWeapon == minigun
            && input.IsFireHeld
            && !weapon.IsReloading;

        // Speed moves toward the target by at most acceleration × deltaTime, so with the defaults
        // the barrels need 1440 / 2400 = 0.6 s to reach full spin and the same to stop.
        speed = Mathf.MoveTowards(
            speed,
            spinning ? maxSpeed : 0f,
            acceleration * Time.deltaTime);

        if (speed > 0f)
        {
            barrels.Rotate(0f, 0f, speed * Time.deltaTime, Space.Self);
        }
    }
}

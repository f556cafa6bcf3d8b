/*
 * Moves a character with a CharacterController and turns it toward the aim. Each Update runs in a
 * fixed order: read the move input, decide sprinting and stamina, move with the resulting speed
 * plus hand-applied gravity, then rotate. The character faces either the mouse hit on a horizontal
 * plane at its own height, or the yaw of ViewOverride when that is set. Other code can scale
 * speed, forbid sprinting or set ViewOverride through the public properties. AimPoint and
 * IsSprinting expose the results of this frame.
 */
using UnityEngine;

/// <summary>
/// 3. şahıs (top-down) hareket ve bakış.
/// - WASD hareket (çapraz giriş normalize edilir),
/// - Fare pozisyonu karakterin yüksekliğindeki yatay düzleme raycast, karakter imlece bakar
/// - CharacterController ile hareket, yerçekimi elle uygulanır
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class PlayerMovement : MonoBehaviour
{
    [SerializeField] private InputReader input;
    [SerializeField] private float walkSpeed = 6f;
    [SerializeField] private float sprintSpeed = 9f;
    [SerializeField] private float gravity = -20f;

    [Header("Stamina")]
    [SerializeField] private float maxSprintTime = 4f;
    [SerializeField] private float regenDelay = 2f;
    [SerializeField] private float fullRegenTime = 3f;  // can be faster than drain, stays capped at max

    private CharacterController controller;
    private Camera mainCamera;
    private float verticalVelocity;
    private float stamina;
    private float lastSprintTime;
    private bool exhausted;

    public Vector3 AimPoint { get; private set; }
    public bool IsSprinting { get; private set; }
    public float SpeedMultiplier { get; set; } = 1f;
    public float WeaponSpeedMultiplier { get; set; } = 1f;
    public bool SprintAllowed { get; set; } = true;
    /// <summary>
    /// World height of the capsule bottom, pushed down by the skin width.
    /// </summary>
    public float GroundHeight => transform.position.y + controller.center.y - controller.height / 2f - controller.skinWidth;
    public Transform ViewOverride { get; set; }
    public float Stamina01 => stamina / maxSprintTime;

    private void Awake()
    {
        controller = GetComponent<CharacterController>();
        mainCamera = Camera.main;
        stamina = maxSprintTime;
    }

    private void Update()
    {
        Vector3 direction = GetMoveDirection();
        UpdateSprint(direction);
        Move(direction);
        RotateTowardsAim();
    }

    private Vector3 GetMoveDirection()
    {
        Vector2 v = input.Move;
        Vector3 direction = new Vector3(v.x, 0f, v.y);
        if (ViewOverride != null)
        {
            // With a view override the input is turned by that view's yaw, so forward follows it.
            direction = Quaternion.Euler(0f, ViewOverride.eulerAngles.y, 0f) * direction;
        }
        // Only over-length input is normalized: diagonal (1,1) has length 1.414 and becomes 1,
        // while partial analog input keeps its size.
        if (direction.sqrMagnitude > 1f)
        {
            direction.Normalize();
        }
        return direction;
    }

    private void UpdateSprint(Vector3 direction)
    {
        // after running dry the key must come all the way up first
        if (!input.IsSprintHeld)
        {
            exhausted = false;
        }

        bool moving = direction.sqrMagnitude > 0.01f;
        // Firing blocks sprinting, as does the exhausted latch set when stamina runs out.
        IsSprinting = SprintAllowed && input.IsSprintHeld && !input.IsFireHeld && !exhausted && moving && stamina > 0f;

        if (IsSprinting)
        {
            stamina -= Time.deltaTime;
            lastSprintTime = Time.time;
            if (stamina <= 0f)
            {
                stamina = 0f;
                exhausted = true;
            }
        }
        else if (Time.time - lastSprintTime >= regenDelay)
        {
            // Regeneration starts regenDelay seconds after the last sprint frame, at maxSprintTime
            // / fullRegenTime per second: with 4 and 3 that is about 1.33 per second, so full from
            // empty in 3 seconds.
            stamina = Mathf.Min(stamina + (maxSprintTime / fullRegenTime) * Time.deltaTime, maxSprintTime);
        }
    }

    private void Move(Vector3 direction)
    {
        float speed = (IsSprinting ? sprintSpeed : walkSpeed) * SpeedMultiplier * WeaponSpeedMultiplier;

        // On the ground the fall speed is reset to a small downward value, so it never builds up
        // while the capsule stays pressed to the floor.
        if (controller.isGrounded && verticalVelocity < 0f)
        {
            verticalVelocity = -2f;
        }
        verticalVelocity += gravity * Time.deltaTime;

        Vector3 velocity = direction * speed + Vector3.up * verticalVelocity;
        controller.Move(velocity * Time.deltaTime);
    }

    private void RotateTowardsAim()
    {
        if (ViewOverride != null)
        {
            transform.rotation = Quaternion.Euler(0f, ViewOverride.eulerAngles.y, 0f);
            // Under a view override the aim point is simply 4 m ahead of the character.
            AimPoint = transform.position + transform.forward * 4f;
            return;
        }

        Ray ray = mainCamera.ScreenPointToRay(input.AimScreenPosition);
        Plane groundPlane = new Plane(Vector3.up, transform.position);

        // If the ray misses the plane, AimPoint keeps its last value and the rotation is left
        // unchanged.
        if (!groundPlane.Raycast(ray, out float distance))
        {
            return;
        }

        AimPoint = ray.GetPoint(distance);
        Vector3 toAim = AimPoint - transform.position;
        toAim.y = 0f;

        // Skips rotation when the cursor is almost on the character, where LookRotation would get
        // a near-zero vector.
        if (toAim.sqrMagnitude > 0.01f)
        {
            transform.rotation = Quaternion.LookRotation(toAim);
        }
    }
}

/*
 * A debug toggle swaps the top-down camera for a first-person view at the player's eye height.
 * Turning it on saves rotation, field of view and near clip, disables TopDownCamera, hands this
 * transform to the player as ViewOverride, and leaves the player's renderers casting shadows only.
 * Turning it off restores all of these. While active, LateUpdate places the camera at the player
 * and turns it by mouse look.
 */
using UnityEngine;

// Test amaçlı birinci şahıs görünüm: kamera oyuncunun göz hizasına geçer, mouse ile etrafa bakılır.
[RequireComponent(typeof(Camera))]
public class DebugFirstPersonView : MonoBehaviour
{
    [SerializeField] private InputReader input;
    [SerializeField] private TopDownCamera topDownCamera;
    [SerializeField] private PlayerMovement player;
    [SerializeField] private float eyeHeight = 1.65f;
    [SerializeField] private float lookSensitivity = 0.12f;
    [SerializeField] private float fieldOfView = 70f;

    private Camera cam;
    private bool active;
    private float yaw;
    private float pitch;
    private Quaternion savedRotation;
    private float savedFieldOfView;
    private float savedNearClip;

    private void Awake() => cam = GetComponent<Camera>();
    private void OnEnable() => input.DebugViewPressed += Toggle;
    private void OnDisable() => input.DebugViewPressed -= Toggle;

    private void Toggle()
    {
        active = !active;
        if (active)
        {
            savedRotation = transform.rotation;
            savedFieldOfView = cam.fieldOfView;
            savedNearClip = cam.nearClipPlane;
            cam.fieldOfView = fieldOfView;
            // A near plane of 0.05 keeps geometry close to the eye from being cut away.
            cam.nearClipPlane = 0.05f;
            // Oyuncunun baktığı yönden başla.
            yaw = player.transform.eulerAngles.y;
            pitch = 0f;
            topDownCamera.enabled = false;
            player.ViewOverride = transform;
            // Oyuncu modeli kamerayı kapatmasın: yalnızca gölgesi çizilir.
            playerRenderers = player.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in playerRenderers) renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
        }
        else
        {
            // Position is not saved; the re-enabled TopDownCamera sets it again on its next
            // LateUpdate.
            transform.rotation = savedRotation;
            cam.fieldOfView = savedFieldOfView;
            cam.nearClipPlane = savedNearClip;
            topDownCamera.enabled = true;
            player.ViewOverride = null;
            foreach (Renderer renderer in playerRenderers) if (renderer != null) renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    private Renderer[] playerRenderers;

    private void LateUpdate()
    {
        if (!active)
        {
            return;
        }

        // Yalnızca oyun ve yerleştirme modunda imleç kilitlenir ve mouse bakışı çevirir.
        bool aiming = input.Mode == InputMode.Gameplay || input.Mode == InputMode.Placement;
        // In any other mode the cursor is unlocked and the view stops turning.
        Cursor.lockState = aiming ? CursorLockMode.Locked : CursorLockMode.None;
        if (aiming)
        {
            Vector2 look = input.LookDelta * lookSensitivity;
            yaw += look.x;
            // Pitch is clamped to ±80 degrees so the view cannot flip over the top; positive mouse
            // y lowers pitch, which tilts the view up.
            pitch = Mathf.Clamp(pitch - look.y, -80f, 80f);
        }

        // Running in LateUpdate means this uses the player's position after all Update calls this
        // frame.
        transform.SetPositionAndRotation(player.transform.position + Vector3.up * eyeHeight, Quaternion.Euler(pitch, yaw, 0f));
    }
}

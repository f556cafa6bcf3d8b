/*
 * Turns the generated input-actions object into polled properties and C# events that are filtered
 * by the current InputMode. Each Player-map action handler reads Mode at the moment the action
 * fires and drops presses the mode does not allow. SetMode is the single way to change mode. When
 * pausing, it saves the aim position so that aim freezes. When entering Gameplay with Fire held,
 * it blocks fire, and Update lifts the block once Fire is released. The Player map is active after
 * OnEnable, and EnableMainMenu swaps it for the Menu map.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputReader : MonoBehaviour
{
    private HoldoutControls controls;
    private Vector2 pausedAim;
    /// <summary>
    /// Only IsFireHeld reads this flag. The Fire performed handler that raises PrimaryPressed
    /// ignores it.
    /// </summary>
    private bool fireBlockedUntilRelease;

    public InputMode Mode { get; private set; }

    public Vector2 Move => Mode == InputMode.Paused ? Vector2.zero : controls.Player.Move.ReadValue<Vector2>();
    /// <summary>
    /// While paused, this returns the position captured by SetMode instead of the live cursor, so
    /// aim stays where it was.
    /// </summary>
    public Vector2 AimScreenPosition => Mode == InputMode.Paused ? pausedAim : controls.Player.AimPosition.ReadValue<Vector2>();
    public bool IsSprintHeld => Mode != InputMode.Paused && controls.Player.Sprint.IsPressed();
    public bool IsFireHeld => Mode == InputMode.Gameplay && !fireBlockedUntilRelease && controls.Player.Fire.IsPressed();
    /// <summary>
    /// MenuNextTab is held for the scoreboard in Gameplay and steps tabs forward in Menu mode.
    /// </summary>
    public bool IsScoreboardHeld => Mode == InputMode.Gameplay && controls.Player.MenuNextTab.IsPressed();
    public Vector2 LookDelta => Mode == InputMode.Paused ? Vector2.zero : controls.Player.Look.ReadValue<Vector2>();

    public event Action PrimaryPressed;
    public event Action ReloadPressed;
    public event Action RotatePressed;
    public event Action CancelPressed;
    public event Action InteractPressed;
    public event Action NextWavePressed;
    public event Action<int> WeaponSlotPressed;
    public event Action<int> MenuTabStep;
    public event Action MenuBuyPressed;
    public event Action PausePressed;
    public event Action GrenadePressed;
    public event Action SecondaryFirePressed;
    public event Action DetonatePressed;
    public event Action DebugViewPressed;

    public event Action<int> MenuNavigate;
    public event Action MenuSubmitPressed;
    public event Action MenuBackPressed;
    public event Action AdminTogglePressed;
    public event Action MenuDeletePressed;

    public event Action<InputMode> ModeChanged;

    private void Awake()
    {
        controls = new HoldoutControls();

        controls.Player.Fire.performed += _ =>
        {
            if (Mode != InputMode.Paused) PrimaryPressed?.Invoke();
        };
        controls.Player.Reload.performed += _ =>
        {
            // Reload is also suppressed during Placement, where the Rotate action is the one that
            // applies.
            if (Mode != InputMode.Paused && Mode != InputMode.Placement) ReloadPressed?.Invoke();
        };
        controls.Player.Rotate.performed += _ =>
        {
            if (Mode == InputMode.Placement) RotatePressed?.Invoke();
        };
        controls.Player.Cancel.performed += _ => OnCancelPerformed();
        controls.Player.Interact.performed += _ =>
        {
            if (Mode != InputMode.Paused) InteractPressed?.Invoke();
        };
        controls.Player.NextWave.performed += _ =>
        {
            if (Mode != InputMode.Paused) NextWavePressed?.Invoke();
        };
        controls.Player.Weapon1.performed += _ =>
        {
            if (Mode != InputMode.Paused) WeaponSlotPressed?.Invoke(0);
        };
        controls.Player.Weapon2.performed += _ =>
        {
            if (Mode != InputMode.Paused) WeaponSlotPressed?.Invoke(1);
        };
        controls.Player.MenuPrevTab.performed += _ =>
        {
            if (Mode == InputMode.Menu) MenuTabStep?.Invoke(-1);
        };
        controls.Player.MenuNextTab.performed += _ =>
        {
            if (Mode == InputMode.Menu) MenuTabStep?.Invoke(1);
        };
        controls.Player.MenuBuy.performed += _ =>
        {
            if (Mode == InputMode.Menu) MenuBuyPressed?.Invoke();
        };
        // Pause has no mode check, so it also fires while Paused and the same input can be used to
        // resume.
        controls.Player.Pause.performed += _ => PausePressed?.Invoke();
        controls.Player.Grenade.performed += _ =>
        {
            if (Mode == InputMode.Gameplay) GrenadePressed?.Invoke();
        };
        controls.Player.Detonate.performed += _ =>
        {
            if (Mode == InputMode.Gameplay) DetonatePressed?.Invoke();
        };
        controls.Player.DebugView.performed += _ =>
        {
            if (Mode != InputMode.Paused) DebugViewPressed?.Invoke();
        };

        // Menu-map handlers have no mode check and fire whenever the Menu map is enabled.
        controls.Menu.Up.performed += _ => MenuNavigate?.Invoke(-1);
        controls.Menu.Down.performed += _ => MenuNavigate?.Invoke(1);
        controls.Menu.Submit.performed += _ => MenuSubmitPressed?.Invoke();
        controls.Menu.Back.performed += _ => MenuBackPressed?.Invoke();
        controls.Menu.AdminToggle.performed += _ => AdminTogglePressed?.Invoke();
        controls.Menu.Delete.performed += _ => MenuDeletePressed?.Invoke();
    }

    private void OnCancelPerformed()
    {
        if (Mode == InputMode.Paused) return;

        // The mode is captured before invoking, so a CancelPressed subscriber that calls SetMode
        // does not change whether secondary fire follows.
        bool gameplayAim = Mode == InputMode.Gameplay;
        CancelPressed?.Invoke();

        if (gameplayAim)
        {
            SecondaryFirePressed?.Invoke();
        }
    }

    /// <summary>
    /// Only the Player map starts enabled, and the Menu map stays off until EnableMainMenu.
    /// </summary>
    private void OnEnable() => controls.Player.Enable();

    private void OnDisable()
    {
        controls.Player.Disable();
        controls.Menu.Disable();
    }

    public void EnableMainMenu()
    {
        controls.Player.Disable();
        controls.Menu.Enable();
    }

    private void OnDestroy() => controls.Dispose();

    private void Update()
    {
        // The block clears on the first frame Fire reads as not pressed.
        if (fireBlockedUntilRelease && !controls.Player.Fire.IsPressed())
            fireBlockedUntilRelease = false;
    }

    public void SetMode(InputMode mode)
    {
        // Repeating the current mode is a no-op: nothing is snapshotted and ModeChanged does not
        // fire.
        if (mode == Mode) return;
        if (mode == InputMode.Paused)
            pausedAim = controls.Player.AimPosition.ReadValue<Vector2>();
        // For example, switching to Gameplay while Fire is held keeps IsFireHeld false until Fire
        // is released, even though Mode is already Gameplay.
        if (mode == InputMode.Gameplay && controls.Player.Fire.IsPressed())
            fireBlockedUntilRelease = true;
        Mode = mode;
        ModeChanged?.Invoke(mode);
    }
}

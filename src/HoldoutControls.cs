/*
 * Builds two input action maps entirely in code, each action with its default keyboard or pointer
 * bindings, and exposes them through the light Player and Menu wrapper structs. Every action is
 * added in the constructor, before anything can enable a map, and the readonly fields keep the set
 * fixed afterwards. Callers reach actions as Player.Fire and switch maps with the wrappers' Enable
 * and Disable, which act on a whole map; Dispose releases both maps.
 */
using System;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as Unity generates them from the input actions asset: the Player map
/// used in battle and the Menu map used by the main menu. InputReader owns one instance and
/// enables one map at a time.
/// </summary>
public class HoldoutControls : IDisposable
{
    /// <summary>
    /// The Player map and its actions; each action field is returned unchanged by the matching
    /// PlayerActions property.
    /// </summary>
    private readonly InputActionMap player;
    private readonly InputAction playerMove;
    private readonly InputAction playerAimPosition;
    private readonly InputAction playerLook;
    private readonly InputAction playerSprint;
    private readonly InputAction playerFire;
    private readonly InputAction playerReload;
    private readonly InputAction playerRotate;
    private readonly InputAction playerCancel;
    private readonly InputAction playerInteract;
    private readonly InputAction playerNextWave;
    private readonly InputAction playerWeapon1;
    private readonly InputAction playerWeapon2;
    private readonly InputAction playerMenuPrevTab;
    private readonly InputAction playerMenuNextTab;
    private readonly InputAction playerMenuBuy;
    private readonly InputAction playerPause;
    private readonly InputAction playerGrenade;
    private readonly InputAction playerDetonate;
    private readonly InputAction playerDebugView;

    private readonly InputActionMap menu;
    private readonly InputAction menuUp;
    private readonly InputAction menuDown;
    private readonly InputAction menuSubmit;
    private readonly InputAction menuBack;
    private readonly InputAction menuAdminToggle;
    private readonly InputAction menuDelete;

    public HoldoutControls()
    {
        // A new map starts disabled, and actions can only be added to a disabled map, so nothing
        // reads input until a wrapper's Enable is called.
        player = new InputActionMap("Player");
        playerMove = player.AddAction("Move", InputActionType.Value);
        // The 2DVector composite turns the four keys into a Vector2; in its default normalized
        // mode W and D held together give about (0.71, 0.71) rather than (1, 1), so diagonal
        // movement is not faster.
        playerMove.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");
        // AimPosition reads the pointer's screen position in pixels, while Look reads its movement
        // since the last update.
        playerAimPosition = player.AddAction("AimPosition", InputActionType.Value, "<Pointer>/position");
        playerLook = player.AddAction("Look", InputActionType.Value, "<Pointer>/delta");
        playerSprint = player.AddAction("Sprint", InputActionType.Button, "<Keyboard>/leftShift");
        playerFire = player.AddAction("Fire", InputActionType.Button, "<Mouse>/leftButton");
        // R reloads in battle and turns the carried piece while placing; InputReader tells them
        // apart by mode.
        playerReload = player.AddAction("Reload", InputActionType.Button, "<Keyboard>/r");
        playerRotate = player.AddAction("Rotate", InputActionType.Button, "<Keyboard>/r");
        // The right button cancels placement and menus, and fires the launcher in battle.
        playerCancel = player.AddAction("Cancel", InputActionType.Button, "<Mouse>/rightButton");
        playerInteract = player.AddAction("Interact", InputActionType.Button, "<Keyboard>/e");
        playerNextWave = player.AddAction("NextWave", InputActionType.Button, "<Keyboard>/g");
        playerWeapon1 = player.AddAction("Weapon1", InputActionType.Button, "<Keyboard>/1");
        playerWeapon2 = player.AddAction("Weapon2", InputActionType.Button, "<Keyboard>/2");
        // Q steps tabs back in a bench menu and throws a grenade in battle; Tab steps forward and,
        // held in battle, shows the scoreboard.
        playerMenuPrevTab = player.AddAction("MenuPrevTab", InputActionType.Button, "<Keyboard>/q");
        playerMenuNextTab = player.AddAction("MenuNextTab", InputActionType.Button, "<Keyboard>/tab");
        playerMenuBuy = player.AddAction("MenuBuy", InputActionType.Button, "<Keyboard>/enter");
        // A second binding, so Enter or Space both trigger MenuBuy; the Menu map's Submit uses the
        // same pair.
        playerMenuBuy.AddBinding("<Keyboard>/space");
        playerPause = player.AddAction("Pause", InputActionType.Button, "<Keyboard>/escape");
        playerGrenade = player.AddAction("Grenade", InputActionType.Button, "<Keyboard>/q");
        playerDetonate = player.AddAction("Detonate", InputActionType.Button, "<Keyboard>/x");
        playerDebugView = player.AddAction("DebugView", InputActionType.Button, "<Keyboard>/f1");

        // In the Menu map, Up and Down also answer to W and S, the keys the Player map reads for
        // Move.
        menu = new InputActionMap("Menu");
        menuUp = menu.AddAction("Up", InputActionType.Button, "<Keyboard>/upArrow");
        menuUp.AddBinding("<Keyboard>/w");
        menuDown = menu.AddAction("Down", InputActionType.Button, "<Keyboard>/downArrow");
        menuDown.AddBinding("<Keyboard>/s");
        menuSubmit = menu.AddAction("Submit", InputActionType.Button, "<Keyboard>/enter");
        menuSubmit.AddBinding("<Keyboard>/space");
        menuBack = menu.AddAction("Back", InputActionType.Button, "<Keyboard>/escape");
        menuAdminToggle = menu.AddAction("AdminToggle", InputActionType.Button, "<Keyboard>/f12");
        menuDelete = menu.AddAction("Delete", InputActionType.Button, "<Keyboard>/delete");
    }

    /// <summary>
    /// Each read makes a new struct holding only this object, so every wrapper reaches the same
    /// actions.
    /// </summary>
    public PlayerActions Player => new PlayerActions(this);
    public MenuActions Menu => new MenuActions(this);

    /// <summary>
    /// Wrappers taken before this call still point at the disposed maps.
    /// </summary>
    public void Dispose()
    {
        player.Dispose();
        menu.Dispose();
    }

    /// <summary>
    /// A view over the Player map; its Enable and Disable switch every action in the map at once.
    /// </summary>
    public struct PlayerActions
    {
        private readonly HoldoutControls wrapper;

        /// <summary>
        /// A default-constructed PlayerActions has a null wrapper and throws on any member, so
        /// wrappers come from the Player property.
        /// </summary>
        public PlayerActions(HoldoutControls wrapper) => this.wrapper = wrapper;

        public InputAction Move => wrapper.playerMove;
        public InputAction AimPosition => wrapper.playerAimPosition;
        public InputAction Look => wrapper.playerLook;
        public InputAction Sprint => wrapper.playerSprint;
        public InputAction Fire => wrapper.playerFire;
        public InputAction Reload => wrapper.playerReload;
        public InputAction Rotate => wrapper.playerRotate;
        public InputAction Cancel => wrapper.playerCancel;
        public InputAction Interact => wrapper.playerInteract;
        public InputAction NextWave => wrapper.playerNextWave;
        public InputAction Weapon1 => wrapper.playerWeapon1;
        public InputAction Weapon2 => wrapper.playerWeapon2;
        public InputAction MenuPrevTab => wrapper.playerMenuPrevTab;
        public InputAction MenuNextTab => wrapper.playerMenuNextTab;
        public InputAction MenuBuy => wrapper.playerMenuBuy;
        public InputAction Pause => wrapper.playerPause;
        public InputAction Grenade => wrapper.playerGrenade;
        public InputAction Detonate => wrapper.playerDetonate;
        public InputAction DebugView => wrapper.playerDebugView;

        public void Enable() => wrapper.player.Enable();
        public void Disable() => wrapper.player.Disable();
    }

    /// <summary>
    /// A view over the Menu map, built the same way as PlayerActions.
    /// </summary>
    public struct MenuActions
    {
        private readonly HoldoutControls wrapper;

        public MenuActions(HoldoutControls wrapper) => this.wrapper = wrapper;

        public InputAction Up => wrapper.menuUp;
        public InputAction Down => wrapper.menuDown;
        public InputAction Submit => wrapper.menuSubmit;
        public InputAction Back => wrapper.menuBack;
        public InputAction AdminToggle => wrapper.menuAdminToggle;
        public InputAction Delete => wrapper.menuDelete;

        public void Enable() => wrapper.menu.Enable();
        public void Disable() => wrapper.menu.Disable();
    }
}

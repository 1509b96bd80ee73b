/*
 * Builds the game's input actions in code. One InputActionAsset holds a Player map and a Spectre
 * map, each with a WASD Move composite, a mouse-delta Look action and single-key actions. The
 * nested wrappers keep each InputAction as a property, so callers attach handlers and read values
 * without looking actions up by name. Enable, Disable and the binding-override JSON calls act on
 * the whole asset, so saved rebinds cover both maps at once.
 */
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions with their default bindings, as the Input System generates them from
/// the actions asset: the Player map for game players and the Spectre map for spectators.
/// </summary>
public class PlayerControls
{
    /// <summary>
    /// Both maps live in this one asset, and the map and action names given here are the
    /// "Map/Action" names that binding overrides refer to.
    /// </summary>
    public InputActionAsset asset { get; } = new InputActionAsset();
    public PlayerActions Player { get; }
    public SpectreActions Spectre { get; }

    public PlayerControls()
    {
        // Each map gets its own action objects, so enabling Player leaves every Spectre action off
        // even where the two share keys.
        Player = new PlayerActions(asset.AddActionMap("Player"));
        Spectre = new SpectreActions(asset.AddActionMap("Spectre"));
    }

    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();
    public void LoadBindingOverridesFromJson(string json) => asset.LoadBindingOverridesFromJson(json);
    public string SaveBindingOverridesAsJson() => asset.SaveBindingOverridesAsJson();

    /// <summary>
    /// WASD composite: binding 0 is the composite, bindings 1 to 4 are up, down, left and right.
    /// </summary>
    private static InputAction AddMove(InputActionMap map)
    {
        // Called once per map, so Player and Spectre each get their own Move action, and rebinding
        // one leaves the other on WASD.
        InputAction move = map.AddAction("Move");
        move.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        return move;
    }

    public class PlayerActions
    {
        private readonly InputActionMap map;
        public InputAction Move { get; }
        public InputAction Look { get; }
        public InputAction Interact { get; }
        public InputAction Fire { get; }
        public InputAction DropItem { get; }
        public InputAction GameMenu { get; }
        public InputAction PlayerList { get; }

        public PlayerActions(InputActionMap map)
        {
            this.map = map;
            Move = AddMove(map);
            // Every action except Move has a single binding, at index 0.
            Look = map.AddAction("Look", binding: "<Mouse>/delta");
            Interact = map.AddAction("Interact", binding: "<Keyboard>/e");
            Fire = map.AddAction("Fire", binding: "<Mouse>/leftButton");
            DropItem = map.AddAction("DropItem", binding: "<Keyboard>/q");
            GameMenu = map.AddAction("GameMenu", binding: "<Keyboard>/escape");
            PlayerList = map.AddAction("PlayerList", binding: "<Keyboard>/tab");
        }

        /// <summary>
        /// Enables only this map, unlike PlayerControls.Enable, which enables every map in the
        /// asset.
        /// </summary>
        public void Enable() => map.Enable();
        public void Disable() => map.Disable();
    }

    public class SpectreActions
    {
        private readonly InputActionMap map;
        public InputAction Move { get; }
        public InputAction Look { get; }
        public InputAction N_Cam { get; }
        public InputAction P_Cam { get; }
        public InputAction GameMenu { get; }
        public InputAction EnableUI { get; }
        public InputAction Ascend { get; }
        public InputAction Decend { get; }

        public SpectreActions(InputActionMap map)
        {
            this.map = map;
            Move = AddMove(map);
            Look = map.AddAction("Look", binding: "<Mouse>/delta");
            // Spectre puts N_Cam and P_Cam on the mouse buttons that Player uses for Fire, and
            // keeps GameMenu on Escape as in Player.
            N_Cam = map.AddAction("N_Cam", binding: "<Mouse>/leftButton");
            P_Cam = map.AddAction("P_Cam", binding: "<Mouse>/rightButton");
            GameMenu = map.AddAction("GameMenu", binding: "<Keyboard>/escape");
            EnableUI = map.AddAction("EnableUI", binding: "<Keyboard>/h");
            Ascend = map.AddAction("Ascend", binding: "<Keyboard>/space");
            Decend = map.AddAction("Decend", binding: "<Keyboard>/leftCtrl");
        }

        public void Enable() => map.Enable();
        public void Disable() => map.Disable();
    }
}

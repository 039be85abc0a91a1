using UnityEngine.InputSystem;

/// <summary>
/// The game's generated wrapper over its controller input actions (the "PlayerInput" action
/// asset), with typed accessors for the maps and actions the scripts name. Action names follow the
/// asset's names ("Menu Toggle_UI" is the accessor MenuToggle_UI). The actions are copied from
/// <see cref="Source"/>, which the host assigns from the content before the wrapper is created.
/// </summary>
public class PlayerInputActionmapAsset : InputActionmapAsset
{
    /// <summary>
    /// The controller action asset every new wrapper copies.
    /// </summary>
    public static InputActionAsset Source;

    public PlayerInputActionmapAsset() : base(Source, nameof(PlayerInputActionmapAsset))
    {
    }

    public UIActions UI => new UIActions(this);

    /// <summary>
    /// The "UI" action map.
    /// </summary>
    public struct UIActions
    {
        private readonly PlayerInputActionmapAsset wrapper;

        public UIActions(PlayerInputActionmapAsset wrapper)
        {
            this.wrapper = wrapper;
        }

        public InputActionMap Get() => wrapper.asset.FindActionMap("UI", true);

        public InputAction MenuToggle_UI => Get().FindAction("Menu Toggle_UI", true);
    }
}

using UnityEngine.InputSystem;

/// <summary>
/// The game's generated wrapper over its keyboard and mouse input actions, with typed accessors
/// for the maps and actions the scripts name. Action names follow the asset's names ("Menu Toggle"
/// is the accessor MenuToggle). The actions are copied from <see cref="Source"/>, which the host
/// assigns from the content before the wrapper is created.
/// </summary>
public class Keyboard_Mouse_InputActionmapAsset : InputActionmapAsset
{
    /// <summary>
    /// The keyboard and mouse action asset every new wrapper copies.
    /// </summary>
    public static InputActionAsset Source;

    public Keyboard_Mouse_InputActionmapAsset() : base(Source, nameof(Keyboard_Mouse_InputActionmapAsset))
    {
    }

    public GeneralActions General => new GeneralActions(this);

    /// <summary>
    /// The "General" action map.
    /// </summary>
    public struct GeneralActions
    {
        private readonly Keyboard_Mouse_InputActionmapAsset wrapper;

        public GeneralActions(Keyboard_Mouse_InputActionmapAsset wrapper)
        {
            this.wrapper = wrapper;
        }

        public InputActionMap Get() => wrapper.asset.FindActionMap("General", true);

        public InputAction MenuToggle => Get().FindAction("Menu Toggle", true);

        public InputAction CharacterScreenToggle => Get().FindAction("Character Screen Toggle", true);

        public InputAction ToggleHUD => Get().FindAction("Toggle HUD", true);
    }
}

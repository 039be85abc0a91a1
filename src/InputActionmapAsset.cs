using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

/// <summary>
/// What the game's generated input wrappers share: each instance holds its own copy of an action
/// asset (its own enabled state and binding overrides), enabled and disabled as a whole.
/// </summary>
public abstract class InputActionmapAsset : IEnumerable<InputAction>, IDisposable
{
    public InputActionAsset asset { get; }

    protected InputActionmapAsset(InputActionAsset source, string wrapperName)
    {
        if (source == null)
        {
            throw new InvalidOperationException($"{wrapperName}.Source must be assigned before the wrapper is created.");
        }

        asset = UnityEngine.Object.Instantiate(source);
        asset.name = source.name;
    }

    public void Enable() => asset.Enable();

    public void Disable() => asset.Disable();

    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) => asset.FindAction(actionNameOrId, throwIfNotFound);

    public void LoadBindingOverridesFromJson(string json, bool removeExisting = true) => asset.LoadBindingOverridesFromJson(json, removeExisting);

    public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose() => UnityEngine.Object.Destroy(asset);
}

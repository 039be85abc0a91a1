/*
 * Refreshing the controls tab rebuilds the key-binding display through the shared controller
 * settings UI.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControlsTab : OptionsTab
{
    [SerializeField]
    private ControllerSettingsUI controllerSettingsUI;

    public override void Refresh()
    {
        controllerSettingsUI.SetupKeybindings();
    }
}

/*
 * Shows the application version from Unity's player settings each time the tab refreshes.
 */
using TMPro;
using UnityEngine;

public class InfoTab : OptionsTab
{
    public TMP_Text AppVersion;

    public override void Refresh()
    {
        AppVersion.text = Application.version;
    }
}

/*
 * Asset, made from the Settings create menu, holding whether screenshake is on.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Settings/Setting Configuration")]
public class SettingConfiguration : ScriptableObject
{
    public bool ScreenshakeOn;
}

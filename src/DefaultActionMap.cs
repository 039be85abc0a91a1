/// <summary>
/// The input action map a scene starts in (InputControllerManager.defaultActionMap). Each name
/// is the action map's name, since PersistentInputManager switches maps by ToString().
/// </summary>
public enum DefaultActionMap
{
    General,
    IdleState,
    BattleScene,
    UI,
    Dialogue,
    Parley,
    Camp,
    WorldMap,
    TutorialScreen
}

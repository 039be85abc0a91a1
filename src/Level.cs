/// <summary>
/// The game's scenes, as SceneLoader loads them; each name is also the scene's name. TitleScreen
/// comes first, so SceneLoader.CurrentLevel reads TitleScreen before any scene was loaded by name
/// (the game starts there). None is no gameplay level.
/// </summary>
public enum Level
{
    TitleScreen,
    MainMenu,
    ModeSelection,
    Run,
    Story,
    Cinematic,
    Camp,
    WorldMap,
    Battle,
    None
}

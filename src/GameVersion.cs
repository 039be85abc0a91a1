/// <summary>
/// The edition a build is made as (SessionController.GameVersion). Prologue and StreamerVersion
/// share the prologue content.
/// </summary>
public enum GameVersion
{
    Full,
    Demo,
    Prologue,
    StreamerVersion,
    Nightmare
}

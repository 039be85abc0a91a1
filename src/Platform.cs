/// <summary>
/// The storefront a build is made for (SessionController.Platform), matching the store builds
/// that SessionController knows (SteamBuild, GOGBuild).
/// </summary>
public enum Platform
{
    Steam,
    GOG
}

using System;

namespace UntamedTactics.Overworld.Domain.SaveState
{
    /// <summary>
    /// The build version that last wrote the account, and the player's settings.
    /// </summary>
    [Serializable]
    public class GameSettings
    {
        public string Version { get; set; } = "";

        public Settings Settings { get; set; } = new Settings();

        public GameSettings()
        {
        }
    }
}

using System;

namespace UntamedTactics.Overworld.Domain.SaveState
{
    /// <summary>
    /// The player's saved game settings.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public Settings()
        {
        }
    }
}

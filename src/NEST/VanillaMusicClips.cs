namespace NEST
{
    /// <summary>
    /// Positions of the base game's music in SoundController.MusicTracks (for PlayMusic(int)).
    /// The default track is the first, the one PlayMusic() plays.
    /// </summary>
    public static class VanillaMusicClips
    {
        public const int MapDefaultMusic = 0;
        public const int MapVanOshorantii = 1;
    }
}

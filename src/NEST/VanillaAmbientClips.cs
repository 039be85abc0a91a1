namespace NEST
{
    /// <summary>
    /// Positions of the base game's ambience in SoundController.AmbientTracks (for PlayAmbient(int)).
    /// </summary>
    public static class VanillaAmbientClips
    {
        public const int Burning = 0;
    }
}

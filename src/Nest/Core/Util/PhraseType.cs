namespace Nest.Core.Util
{
    /// <summary>
    /// The kind of a generated hero phrase (PGHeroPhrasesDataCard). A dialogue line names a kind as
    /// a placeholder, for example "{Greeting}" (OverworldAPI.ReplacePGText).
    /// </summary>
    public enum PhraseType
    {
        Greeting,
        Boast,
        Worry,
        Farewell
    }
}

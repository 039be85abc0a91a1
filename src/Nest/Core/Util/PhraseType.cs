namespace Nest.Core.Util
{
    /// <summary>
    /// The kind of a generated hero phrase (PGHeroPhrasesDataCard). The scripts name no kind, so
    /// none is declared yet; the design data that brings phrases adds its kinds here.
    /// </summary>
    public enum PhraseType
    {
    }
}

namespace Nest.Core.Domain
{
    /// <summary>
    /// The kind of a result. RoundResult comes first, so a result built without a type is one.
    /// </summary>
    public enum ResultType
    {
        RoundResult = 0,
        PlayersResult = 1,
        NestObjectCreated = 2,
        NestObjectDestroyed = 3,
        ValueChange = 4,
        Event = 5
    }
}

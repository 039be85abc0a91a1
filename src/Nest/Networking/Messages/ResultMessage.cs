namespace Nest.Networking.Messages
{
    /// <summary>
    /// A game result sent over the network: its id and its data.
    /// </summary>
    public class ResultMessage : NetworkMessage
    {
        public int ResultId { get; set; }

        public object MessageData { get; set; }
    }
}

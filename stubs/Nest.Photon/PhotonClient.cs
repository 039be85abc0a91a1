// Stand-in for the Photon back end: a client alone in a local room, no network. Messages sent to all are kept in
// SentMessages; RaiseEvent delivers an event to this client as if it came from the room.
using System.Collections.Generic;
using Nest.Networking.Messages;

namespace Nest.Photon
{
    public delegate void PhotonEventHandler(byte code, int sender, NetworkMessage message);

    public class PhotonClient
    {
        public PhotonClient(int playerNr = 1)
        {
            PlayerNr = playerNr;
        }

        /// <summary>
        /// This client's number in the room.
        /// </summary>
        public int PlayerNr { get; }

        public event PhotonEventHandler OnReceiveEvent;

        public List<NetworkMessage> SentMessages { get; } = new List<NetworkMessage>();

        public void SendMessageToAll(NetworkMessage message)
        {
            lock (SentMessages)
            {
                SentMessages.Add(message);
            }
        }

        public void RaiseEvent(byte code, int sender, NetworkMessage message)
        {
            OnReceiveEvent?.Invoke(code, sender, message);
        }
    }
}

// Stand-in for the Photon back end: the envelope of every message that goes through a Photon room. It lives here
// because the Photon client's events carry it; the game's own messages derive from it.
namespace Nest.Networking.Messages
{
    public class NetworkMessage
    {
        public int MessageCode { get; set; }
    }
}

// Stand-in for the Photon back end: the event a client sends to answer an action request (request id, ability id and
// the chosen parameters).
using Nest.Networking.Messages;

namespace Nest.Photon.Events
{
    public class ResponsePhotonEvent : NetworkMessage
    {
        public ResponsePhotonEvent(int requestId, int abilityId, object[] parameters)
        {
            RequestId = requestId;
            AbilityId = abilityId;
            Parameters = parameters;
        }

        public int RequestId { get; }

        public int AbilityId { get; }

        public object[] Parameters { get; }
    }
}

// Stand-in for the Photon back end: a local room handler with no network. ConnectToMaster returns a task that has not
// started yet (the caller starts it); when it runs, the handler counts as connected to the master server and says so.
using System.Threading.Tasks;

namespace Nest.Photon
{
    public class PhotonRoomHandler
    {
        public PhotonRoomHandler(PhotonSettings settings)
        {
            Settings = settings;
        }

        public PhotonSettings Settings { get; }

        public bool IsConnectedToMaster { get; private set; }

        public Task ConnectToMaster()
        {
            return new Task(() =>
            {
                IsConnectedToMaster = true;
                UnityEngine.Debug.Log($"[Photon] Connected to the master server (local stand-in, no network): app {Settings?.PhotonAppId}, version {Settings?.AppVersion}");
            });
        }
    }
}

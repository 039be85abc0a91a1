// Stand-in for the Photon back end: the settings a room handler connects with. No Photon server is reached from this
// machine; the values are only kept.
namespace Nest.Photon
{
    public class PhotonSettings
    {
        public string PhotonAppId { get; set; }

        public string AppVersion { get; set; }
    }
}

// Stand-in for the PlayFab back end: a local login service, no network. In "guest" mode Login succeeds on this
// machine; any other mode would need the real service, so Login fails.
using System.Threading.Tasks;
using Nest.Networking.Interfaces;

namespace Nest.Playfab
{
    public class PlayfabClient : ILoginHandler
    {
        public PlayfabClient(string appId, string mode)
        {
            AppId = appId;
            Mode = mode;
        }

        public string AppId { get; }

        public string Mode { get; }

        public bool IsLoggedIn { get; private set; }

        public Task<bool> Login()
        {
            IsLoggedIn = Mode == "guest";
            return Task.FromResult(IsLoggedIn);
        }
    }
}

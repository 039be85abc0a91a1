// Stand-in for the PlayFab back end: the contract of a login service. It lives here because the PlayFab client
// implements it and this assembly cannot see the game's.
using System.Threading.Tasks;

namespace Nest.Networking.Interfaces
{
    public interface ILoginHandler
    {
        bool IsLoggedIn { get; }

        Task<bool> Login();
    }
}

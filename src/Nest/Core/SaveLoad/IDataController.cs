using System.Threading.Tasks;
using UntamedTactics.Overworld.Domain.SaveState;

namespace Nest.Core.SaveLoad
{
    /// <summary>
    /// Stores and reads the player's account and the current run.
    /// </summary>
    public interface IDataController
    {
        Task<bool> HasAccount();

        Task<bool> HasSession();

        /// <summary>
        /// The stored account, or null when it cannot be read.
        /// </summary>
        Task<Account> LoadAccount();

        /// <summary>
        /// The stored run, or null when there is none.
        /// </summary>
        Task<Session> LoadSession();

        Task SaveAccount(Account account);

        Task SaveSession(Session session);

        Task ClearSession();

        void ClearAccount();
    }
}

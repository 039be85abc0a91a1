using System;
using System.Threading.Tasks;
using Nest.Core.SaveLoad;
using UntamedTactics.Overworld.Domain.SaveState;

/// <summary>
/// Saves the account and the current run on this machine, under Application.persistentDataPath.
/// </summary>
public class LocalDataController : IDataController
{
    public LocalDataController()
    {
    }

    /// <summary>
    /// Deletes the stored account and run.
    /// </summary>
    public static void ResetAccount()
    {
        throw new NotImplementedException();
    }

    public Task<bool> HasAccount()
    {
        throw new NotImplementedException();
    }

    public Task<bool> HasSession()
    {
        throw new NotImplementedException();
    }

    public Task<Account> LoadAccount()
    {
        throw new NotImplementedException();
    }

    public Task<Session> LoadSession()
    {
        throw new NotImplementedException();
    }

    public Task SaveAccount(Account account)
    {
        throw new NotImplementedException();
    }

    public Task SaveSession(Session session)
    {
        throw new NotImplementedException();
    }

    public Task ClearSession()
    {
        throw new NotImplementedException();
    }

    public void ClearAccount()
    {
        throw new NotImplementedException();
    }
}

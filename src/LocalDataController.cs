using System;
using System.IO;
using System.Threading.Tasks;
using Nest.Core.SaveLoad;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics.Overworld.Domain.SaveState;

/// <summary>
/// Saves the account and the current run on this machine, under Application.persistentDataPath,
/// as account.sav and session.sav in the Serializer's type-preserving text. The work is done at
/// once on the calling thread and handed back as completed tasks.
/// </summary>
public class LocalDataController : IDataController
{
    public const string AccountFileName = "account.sav";
    public const string SessionFileName = "session.sav";

    public static string AccountPath => Path.Combine(Application.persistentDataPath, AccountFileName);

    public static string SessionPath => Path.Combine(Application.persistentDataPath, SessionFileName);

    public LocalDataController()
    {
    }

    /// <summary>
    /// Deletes the stored account and run.
    /// </summary>
    public static void ResetAccount()
    {
        Delete(AccountPath);
        Delete(SessionPath);
    }

    public Task<bool> HasAccount()
    {
        return Task.FromResult(File.Exists(AccountPath));
    }

    public Task<bool> HasSession()
    {
        return Task.FromResult(File.Exists(SessionPath));
    }

    /// <summary>
    /// The stored account, or null when there is none or it cannot be read.
    /// </summary>
    public Task<Account> LoadAccount()
    {
        return Task.FromResult(Read<Account>(AccountPath));
    }

    /// <summary>
    /// The stored run, or null when there is none or it cannot be read.
    /// </summary>
    public Task<Session> LoadSession()
    {
        return Task.FromResult(Read<Session>(SessionPath));
    }

    public Task SaveAccount(Account account)
    {
        Write(AccountPath, account);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Saving no run deletes the stored one.
    /// </summary>
    public Task SaveSession(Session session)
    {
        if (session == null)
        {
            Delete(SessionPath);
        }
        else
        {
            Write(SessionPath, session);
        }

        return Task.CompletedTask;
    }

    public Task ClearSession()
    {
        Delete(SessionPath);
        return Task.CompletedTask;
    }

    public void ClearAccount()
    {
        Delete(AccountPath);
    }

    private static T Read<T>(string path) where T : class
    {
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            var result = Serializer.DeserializeFromString(File.ReadAllText(path)) as T;
            if (result == null)
            {
                Debug.LogWarning($"[Save] {path} holds no {typeof(T).Name}.");
            }

            return result;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[Save] Could not read {path}: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Writes a temporary file first and then puts it in place, so a failed write leaves the
    /// previous save whole.
    /// </summary>
    private static void Write(string path, object value)
    {
        if (value == null)
        {
            return;
        }

        var text = Serializer.SerializeToString(value);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var temp = path + ".tmp";
        File.WriteAllText(temp, text);
        File.Move(temp, path, true);
    }

    private static void Delete(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}

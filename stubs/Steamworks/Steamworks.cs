// Stand-in for Steamworks.NET (the Steam storefront API): no Steam client runs on this machine, so SteamAPI.Init
// fails and no DLC is installed unless a test's own call says otherwise; achievements and stats are kept across starts,
// as the storefront keeps them, in SteamUserStats.json in the save folder (Application.persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Steamworks
{
    /// <summary>A Steam application or DLC id.</summary>
    public struct AppId_t : IEquatable<AppId_t>
    {
        public uint m_AppId;

        public AppId_t(uint value) => m_AppId = value;

        public bool Equals(AppId_t other) => m_AppId == other.m_AppId;
        public override bool Equals(object obj) => obj is AppId_t other && Equals(other);
        public override int GetHashCode() => m_AppId.GetHashCode();
        public override string ToString() => m_AppId.ToString();
    }

    public static class SteamAPI
    {
        static bool clientRunning;

        /// <summary>False: no Steam client runs here (unless a test called SetClientRunning(true)).</summary>
        public static bool Init() => clientRunning;

        /// <summary>Stand-in only, for tests: pretend a Steam client runs, so that Init succeeds.</summary>
        public static void SetClientRunning(bool running) => clientRunning = running;

        /// <summary>A fresh process: no client, no DLC; achievements and stats are read again from the save folder.</summary>
        internal static void Reset()
        {
            clientRunning = false;
            SteamApps.Reset();
            SteamUserStats.Reset();
        }
    }

    public static class SteamApps
    {
        static readonly HashSet<AppId_t> installedDlc = new HashSet<AppId_t>();
        static string language = "english";

        /// <summary>False unless a test installed the DLC with SetDlcInstalled.</summary>
        public static bool BIsDlcInstalled(AppId_t appID) => installedDlc.Contains(appID);

        /// <summary>The Steam language code of the game ("english" unless a test set another).</summary>
        public static string GetCurrentGameLanguage() => language;

        /// <summary>Stand-in only, for tests: marks a DLC as installed or not.</summary>
        public static void SetDlcInstalled(AppId_t appID, bool installed)
        {
            if (installed) installedDlc.Add(appID);
            else installedDlc.Remove(appID);
        }

        /// <summary>Stand-in only, for tests: the language code GetCurrentGameLanguage returns.</summary>
        public static void SetCurrentGameLanguage(string languageCode) => language = languageCode;

        internal static void Reset()
        {
            installedDlc.Clear();
            language = "english";
        }
    }

    /// <summary>Achievements and integer stats, read from SteamUserStats.json in the save folder and written to it on each
    /// change (StoreStats has nothing more to upload).</summary>
    public static class SteamUserStats
    {
        class Kept
        {
            public HashSet<string> Achievements { get; set; } = new HashSet<string>();
            public Dictionary<string, int> Stats { get; set; } = new Dictionary<string, int>();
        }

        static Kept kept;

        static string FilePath => Path.Combine(UnityEngine.Application.persistentDataPath, "SteamUserStats.json");

        /// <summary>What is kept, read from the save folder at the first use after a (re)start.</summary>
        static Kept Data => kept ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<Kept>(File.ReadAllText(FilePath)) ?? new Kept() : new Kept();

        static bool Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
            return true;
        }

        /// <summary>A fresh process: what was kept is read again from the save folder.</summary>
        internal static void Reset() => kept = null;

        public static bool SetAchievement(string pchName)
        {
            Data.Achievements.Add(pchName);
            return Save();
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = Data.Achievements.Contains(pchName);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            Data.Stats[pchName] = nData;
            return Save();
        }

        public static bool GetStat(string pchName, out int pData)
        {
            Data.Stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool StoreStats() => true;

        /// <summary>Clears every stat, and the achievements too when asked.</summary>
        public static bool ResetAllStats(bool bAchievementsToo)
        {
            Data.Stats.Clear();
            if (bAchievementsToo) Data.Achievements.Clear();
            return Save();
        }
    }
}

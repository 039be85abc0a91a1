// Stand-in for the GOG Galaxy SDK (Galaxy.Api): no Galaxy client runs on this machine; Init records the call, no DLC
// is installed unless a test's own call says otherwise, and the game language is "english" unless a test sets it.
using System.Collections.Generic;

namespace Galaxy.Api
{
    public class InitParams
    {
        public string clientID;
        public string clientSecret;

        public InitParams(string clientID, string clientSecret)
        {
            this.clientID = clientID;
            this.clientSecret = clientSecret;
        }
    }

    public static class GalaxyInstance
    {
        static IApps apps = new IApps();

        /// <summary>A fresh process: not initialised, no DLC.</summary>
        internal static void Reset()
        {
            apps = new IApps();
            Initialized = false;
        }

        /// <summary>Stand-in only: whether Init has been called.</summary>
        public static bool Initialized { get; private set; }

        public static void Init(InitParams initParams) => Initialized = true;

        public static IApps Apps() => apps;
    }

    /// <summary>The applications interface (the SDK names this class IApps).</summary>
    public class IApps
    {
        readonly HashSet<ulong> installedDlc = new HashSet<ulong>();
        string language = "english";

        internal IApps()
        {
        }

        /// <summary>False unless a test installed the DLC with SetDlcInstalled.</summary>
        public bool IsDlcInstalled(ulong productID) => installedDlc.Contains(productID);

        /// <summary>GOG's language name, for example "english" or "chinese (simplified)".</summary>
        public string GetCurrentGameLanguage() => language;

        /// <summary>Stand-in only, for tests: marks a DLC as installed or not.</summary>
        public void SetDlcInstalled(ulong productID, bool installed)
        {
            if (installed) installedDlc.Add(productID);
            else installedDlc.Remove(productID);
        }

        /// <summary>Stand-in only, for tests: the language name GetCurrentGameLanguage returns.</summary>
        public void SetCurrentGameLanguage(string languageName) => language = languageName;
    }
}

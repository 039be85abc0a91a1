using Nest.Networking.Account;
using Nest.Networking.Interfaces;
using Nest.Photon;
using UnityEngine;
using Nest.Playfab;

[CreateAssetMenu(menuName = ("Multiplayer Handler"))]
public class MultiplayerHandler: ScriptableObject
{
    public string PlayfabAppId;
    public string PhotonAppId;
    public string AppVersion;
    public AccountDataBucket AccountData;
    public PhotonRoomHandler RoomHandler { get; private set; }
    public ILoginHandler loginHandler { get; private set; }
    public bool Initialized { get; private set; }

    /// <summary>
    /// This checks whether the Multiplayer handler instance has been
    /// initialized (first called).
    /// It checks for null on the required public properties.
    /// </summary>
    private void CheckInitialize()
    {
        // Also re-initializes when a handler is null even though Initialized is set, since a
        // ScriptableObject can keep the flag while the runtime objects are gone.
        if (!Initialized 
            || RoomHandler == null 
            || loginHandler == null)
            Initialize();
    }
    
    /// <summary>
    /// Standard initializer for the MultiplayerHandler instance,
    /// it initializes a new RoomHandler and initializes loginHandler.
    /// </summary>
    public void Initialize()
    {
        // Every call builds fresh room and login handlers, replacing any earlier ones.
        RoomHandler = new PhotonRoomHandler(new PhotonSettings
        {
            PhotonAppId = PhotonAppId, AppVersion = AppVersion
        });
        loginHandler = new PlayfabClient(PlayfabAppId, "guest");
        Initialized = true;
    }

    /// <summary>
    /// Function that is called if you want to
    /// connect to photon master / lobby.
    /// </summary>
    public void ConnectToMaster()
    {
        CheckInitialize();
        // ConnectToMaster returns a task that is started here and not awaited, so this method
        // returns before the connection is made.
        RoomHandler.ConnectToMaster().Start();
    }
}

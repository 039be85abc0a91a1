using System;

namespace Nest.Networking.Account
{
    /// <summary>
    /// The online account of the player.
    /// </summary>
    [Serializable]
    public class AccountData
    {
        public string Nickname { get; set; }

        public string AccountId { get; set; }

        public string Email { get; set; }
    }
}

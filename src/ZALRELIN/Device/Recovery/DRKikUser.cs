namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A Kik user (a row of ZKIKUSER) named by a recovered message.
    /// </summary>
    public class DRKikUser
    {
        /// <summary>The user name, the account id Kik shows for the user.</summary>
        public string Number { get; internal set; }

        /// <summary>The display name.</summary>
        internal string Name { get; set; }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// What an account of contacts is.
    /// </summary>
    public enum AccountKind
    {
        /// <summary>
        /// The local store of a phone.
        /// </summary>
        Phone,

        /// <summary>
        /// The device itself, where it has no accounts.
        /// </summary>
        Mobile,

        /// <summary>
        /// An account on a server (iCloud, Exchange, CardDAV...).
        /// </summary>
        ICloud,
    }
}

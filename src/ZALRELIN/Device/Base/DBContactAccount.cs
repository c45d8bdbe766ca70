namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One contact store (ABStore row) of the address book, with the account name read from the
    /// accounts database when the store belongs to an account.
    /// </summary>
    internal class DBContactAccount
    {
        /// <summary>
        /// ROWID of the store; contacts and groups name it in their StoreID column.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The store's own name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The store type: 0 the local store on the phone, 1 Exchange, others CardDAV and the like.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// The store's external identifier (a CardDAV URL for a CardDAV account).
        /// </summary>
        public string exIdentify { get; set; }

        /// <summary>
        /// The store's sync tag; it names the service for social accounts.
        /// </summary>
        public string syncTag { get; set; }

        /// <summary>
        /// The user name of the account the store belongs to, or null.
        /// </summary>
        public string AccountName { get; set; }
    }
}

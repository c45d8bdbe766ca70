using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One group (ABGroup row) with the keys of its members.
    /// </summary>
    internal class DBContactGroupItem
    {
        public int Id { get; set; }

        /// <summary>
        /// The sync key of the group, "Group/ROWID".
        /// </summary>
        public string Key { get; set; }

        public string Name { get; set; }
        public int StoreID { get; set; }
        public int storeType { get; set; }

        /// <summary>
        /// The sync keys (ROWIDs as text) of the member contacts.
        /// </summary>
        public List<string> members { get; set; }
    }
}

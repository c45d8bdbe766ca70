namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One contact (ABPerson row) of the address book database. Times are seconds since
    /// 2001-01-01 UTC, as the database keeps them.
    /// </summary>
    internal class DBContactItem
    {
        public int Id { get; set; }

        /// <summary>
        /// The sync key of the contact: its ROWID as text.
        /// </summary>
        public string Key { get; set; }

        public string guid { get; set; }
        public int storeId { get; set; }
        public int storeType { get; set; }
        public double createTime { get; set; }
        public double modifyTime { get; set; }
        public string First { get; set; }
        public string FirstPro { get; set; }
        public string Middle { get; set; }
        public string MiddlePro { get; set; }
        public string Last { get; set; }
        public string LastPro { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string Maiden { get; set; }
        public string Nickname { get; set; }
        public string note { get; set; }
        public string org { get; set; }
        public string depart { get; set; }
        public string JobTitle { get; set; }

        /// <summary>
        /// The birthday in seconds since 2001, 0 when the contact has none.
        /// </summary>
        public double Birthday { get; set; }

        /// <summary>
        /// The full size picture, or the latest thumbnail when there is no full size one; null
        /// when the contact has no picture.
        /// </summary>
        public byte[] PictureData { get; set; }
    }
}

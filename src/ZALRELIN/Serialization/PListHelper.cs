namespace ZALRELIN.Serialization
{
    /// <summary>
    /// Binary plist bytes for the device protocols and the SQLite blobs that hold plists.
    /// </summary>
    public static class PListHelper
    {
        public static byte[] ToPlist(NSDictionary dict)
        {
            return NSPropertyList.ToBytes(dict, NSPropertyListFormat.Binary);
        }

        public static byte[] ToPlist(NSArray array)
        {
            return NSPropertyList.ToBytes(array, NSPropertyListFormat.Binary);
        }

        public static byte[] ToPlist(NSPropertyList plist)
        {
            return NSPropertyList.ToBytes(plist.ContentObject, NSPropertyListFormat.Binary);
        }

        /// <summary>
        /// Parses a received plist (binary, or XML when the peer sent XML); null for no data.
        /// </summary>
        public static NSPropertyList PropFromPlist(byte[] data)
        {
            return NSPropertyList.FromData(data);
        }
    }
}

namespace ZALRELIN.Serialization.Property
{
    /// <summary>
    /// A plist dictionary built for PlistWriter; it is an NSDictionary, so it holds the same
    /// values and nests with NSDictionary/NSArray.
    /// </summary>
    public class PlistDictionary : NSDictionary
    {
        /// <summary>Sets key to a string value (adding or replacing it).</summary>
        public void SetString(string key, string value)
        {
            this[key] = value ?? string.Empty;
        }
    }
}

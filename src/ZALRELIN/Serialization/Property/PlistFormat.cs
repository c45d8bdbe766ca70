namespace ZALRELIN.Serialization.Property
{
    /// <summary>
    /// The encodings PlistWriter writes, numbered as CoreFoundation's CFPropertyListFormat.
    /// </summary>
    public enum PlistFormat
    {
        Xml = 100,
        Binary = 200
    }
}

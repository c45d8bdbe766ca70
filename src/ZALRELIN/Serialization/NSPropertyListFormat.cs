namespace ZALRELIN.Serialization
{
    /// <summary>
    /// The two plist encodings, numbered as CoreFoundation's CFPropertyListFormat. Xml and XML
    /// are the same value (the callers write both).
    /// </summary>
    public enum NSPropertyListFormat
    {
        Xml = 100,
        Binary = 200,
        XML = Xml
    }
}

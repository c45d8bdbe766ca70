namespace ZALRELIN.Serialization.Property
{
    /// <summary>
    /// A plist array built for PlistWriter; it is an NSArray.
    /// </summary>
    public class PlistArray : NSArray
    {
    }
}

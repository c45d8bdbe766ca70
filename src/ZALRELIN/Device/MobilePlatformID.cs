namespace ZALRELIN.Device
{
    /// <summary>
    /// Platform of a phone, and the target an encoder sizes its output for.
    /// </summary>
    public enum MobilePlatformID
    {
        None = 0,
        Apple,
        IOS,
        IOSCommon,
        iPhone,
        SymbianOS,
    }
}

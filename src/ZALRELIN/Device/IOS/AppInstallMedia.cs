namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Where an app to install comes from, when the caller knows it.
    /// </summary>
    public enum AppInstallMedia
    {
        Unknown = 0,
    }
}

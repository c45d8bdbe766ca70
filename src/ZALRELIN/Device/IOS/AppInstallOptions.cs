namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Options of an app install.
    /// </summary>
    public enum AppInstallOptions
    {
        None = 0,
    }
}

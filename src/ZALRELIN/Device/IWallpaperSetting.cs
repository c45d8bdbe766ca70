namespace ZALRELIN.Device
{
    /// <summary>
    /// The wallpapers of the device; changes to them are written in a transaction.
    /// </summary>
    public interface IWallpaperSetting : IMobileTransaction
    {
    }
}

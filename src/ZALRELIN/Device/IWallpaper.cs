namespace ZALRELIN.Device
{
    /// <summary>
    /// A wallpaper of the device (home or lock screen).
    /// </summary>
    public interface IWallpaper
    {
    }
}

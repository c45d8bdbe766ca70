using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The local copy of the device's wallpapers that the save tasks write their changes into;
    /// the changes reach the files with Commit.
    /// </summary>
    internal interface IWallpaperDB
    {
        /// <summary>
        /// Takes the change of the wallpaper (added, modified or deleted); gives the number of
        /// wallpapers changed (0 when there was nothing to take).
        /// </summary>
        int UpdateItem(BaseWallpaper item);

        /// <summary>
        /// Removes every wallpaper; gives how many there were.
        /// </summary>
        int ClearAll();
    }
}

using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The wallpapers of the device.
    /// </summary>
    public interface IWallpaperList : IList<IWallpaper>
    {
        /// <summary>
        /// Adds a wallpaper for the screen from an image file; it goes to the device with the next
        /// save.
        /// </summary>
        IWallpaper Add(string fileName, WallpaperType type);
    }
}

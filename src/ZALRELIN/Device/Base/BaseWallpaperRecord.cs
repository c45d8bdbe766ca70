namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A wallpaper of the device: the screen it is shown on and the local image file that holds
    /// its picture.
    /// </summary>
    public class BaseWallpaperRecord : DataRecord
    {
        public WallpaperType type;
        /// <summary>The name the picture is shown under.</summary>
        public string fileName;
        /// <summary>Full path of the local image file.</summary>
        public string path;
        /// <summary>Length in bytes of the image file.</summary>
        public long size;
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Screen a wallpaper is shown on.
    /// </summary>
    public enum WallpaperType
    {
        Home,
        Lock
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// How a media folder is filled: by the system, by hand, or by rules (smart folders).
    /// </summary>
    public enum MediaFolderKind
    {
        Normal = 0,
        System,
        Manual,
        Custom,
        Smart,
        SmartVideo,
        AutoPlaylist,
    }
}

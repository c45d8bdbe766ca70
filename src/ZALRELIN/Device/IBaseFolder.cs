namespace ZALRELIN.Device
{
    /// <summary>
    /// A folder of media items (an album, a playlist, ...).
    /// </summary>
    public interface IBaseFolder
    {
        MediaFolderCategory Category { get; }
    }
}

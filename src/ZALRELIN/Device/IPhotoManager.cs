namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the photos of the device.
    /// </summary>
    public interface IPhotoManager
    {
        IPhotoFolderList Folders { get; }
    }
}

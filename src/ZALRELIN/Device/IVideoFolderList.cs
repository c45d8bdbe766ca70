namespace ZALRELIN.Device
{
    /// <summary>
    /// The video folders of a device.
    /// </summary>
    public interface IVideoFolderList
    {
        /// <summary>
        /// The folder of the videos taken with the camera.
        /// </summary>
        IVideoFolder CameraFolder { get; }

        /// <summary>
        /// The folder with the given title, or null.
        /// </summary>
        IVideoFolder Find(string title);
    }
}

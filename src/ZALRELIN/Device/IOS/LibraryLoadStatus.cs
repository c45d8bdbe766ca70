namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// How far a media library has been read from the device.
    /// </summary>
    internal enum LibraryLoadStatus
    {
        NotLoaded,
        Loading,
        Loaded,
        Error
    }
}

namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// Which file of a photo asset is read: the original, the live-photo clip, or the edited
    /// version (as the original format or as JPEG).
    /// </summary>
    public enum IOSPhotoFileType
    {
        PhotoOrigin,
        PhotoMovie,
        PhotoAdjOrigin,
        PhotoAdjJpg
    }
}

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Source of a photo read by PhotoDao: a library image, or an image that came in through the
    /// photo stream.
    /// </summary>
    public enum PhotoType
    {
        Image,
        StreamPhoto
    }
}

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// One media category a library offers (audio, video, podcasts, ...).
    /// </summary>
    internal abstract class MediaLibraryGroup
    {
    }
}

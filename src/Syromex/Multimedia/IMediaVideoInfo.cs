namespace Syromex.Multimedia
{
    /// <summary>
    /// One video stream of a media file.
    /// </summary>
    public interface IMediaVideoInfo
    {
        int Width { get; }

        int Height { get; }
    }
}

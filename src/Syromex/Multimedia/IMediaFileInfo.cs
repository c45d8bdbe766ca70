namespace Syromex.Multimedia
{
    /// <summary>
    /// What a media info server tells of a media file: its length and its first audio and video
    /// streams.
    /// </summary>
    public interface IMediaFileInfo
    {
        /// <summary>The length in seconds; 0 when unknown.</summary>
        double Length { get; }

        /// <summary>The first audio stream; null when the file has none.</summary>
        IMediaAudioInfo DefaultAudioStream { get; }

        /// <summary>The first video stream; null when the file has none.</summary>
        IMediaVideoInfo DefaultVideoStream { get; }
    }
}

namespace Syromex.Multimedia
{
    /// <summary>
    /// One audio stream of a media file.
    /// </summary>
    public interface IMediaAudioInfo
    {
        /// <summary>Kilobits per second.</summary>
        int Bitrate { get; }

        /// <summary>Samples per second.</summary>
        int SampleRate { get; }

        int Channels { get; }

        /// <summary>The four-character code of the codec (MediaUtils.MakeFourCC); 0 when unknown.</summary>
        uint FourCC { get; }
    }
}

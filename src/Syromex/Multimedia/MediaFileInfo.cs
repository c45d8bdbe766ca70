namespace Syromex.Multimedia
{
    /// <summary>
    /// A copy of the information of a media file, kept in this process (a server's object can be
    /// released once it is copied).
    /// </summary>
    public class MediaFileInfo : IMediaFileInfo
    {
        private readonly double length;
        private readonly AudioInfo audio;
        private readonly VideoInfo video;

        public MediaFileInfo(double length, IMediaAudioInfo audio, IMediaVideoInfo video)
        {
            this.length = length;
            this.audio = audio == null ? null : new AudioInfo(audio.Bitrate, audio.SampleRate, audio.Channels, audio.FourCC);
            this.video = video == null ? null : new VideoInfo(video.Width, video.Height);
        }

        /// <summary>Copies the information of <paramref name="source"/>.</summary>
        public MediaFileInfo(IMediaFileInfo source)
            : this(source.Length, source.DefaultAudioStream, source.DefaultVideoStream)
        {
        }

        public double Length
        {
            get { return length; }
        }

        public IMediaAudioInfo DefaultAudioStream
        {
            get { return audio; }
        }

        public IMediaVideoInfo DefaultVideoStream
        {
            get { return video; }
        }

        private sealed class AudioInfo : IMediaAudioInfo
        {
            private readonly int bitrate;
            private readonly int sampleRate;
            private readonly int channels;
            private readonly uint fourCC;

            public AudioInfo(int bitrate, int sampleRate, int channels, uint fourCC)
            {
                this.bitrate = bitrate;
                this.sampleRate = sampleRate;
                this.channels = channels;
                this.fourCC = fourCC;
            }

            public int Bitrate
            {
                get { return bitrate; }
            }

            public int SampleRate
            {
                get { return sampleRate; }
            }

            public int Channels
            {
                get { return channels; }
            }

            public uint FourCC
            {
                get { return fourCC; }
            }
        }

        private sealed class VideoInfo : IMediaVideoInfo
        {
            private readonly int width;
            private readonly int height;

            public VideoInfo(int width, int height)
            {
                this.width = width;
                this.height = height;
            }

            public int Width
            {
                get { return width; }
            }

            public int Height
            {
                get { return height; }
            }
        }
    }
}

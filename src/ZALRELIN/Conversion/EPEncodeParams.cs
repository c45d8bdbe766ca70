using System;
using System.Drawing;
using Syromex.Multimedia;
using ZALRELIN.Device;

namespace ZALRELIN.Conversion
{
    /// <summary>
    /// The settings a file is encoded with before it goes to a phone: container (FileFourCC and
    /// its extension), audio stream and, for video, a picture sized to fit the phone's screen.
    /// </summary>
    public class EPEncodeParams : IEncodeParams
    {
        /// <summary>The container, as a four-character code (MediaUtils.MakeFourCC).</summary>
        public int FileFourCC { get; set; }

        /// <summary>The file extension of the container, without the dot.</summary>
        public string FormatExt { get; set; }

        public int SampleRate { get; set; }

        public int Channel { get; set; }

        /// <summary>Audio bits per second.</summary>
        public int AudioBitrate { get; set; }

        /// <summary>The audio codec, as a four-character code.</summary>
        public int AudioEncoder { get; set; }

        /// <summary>The video codec, as a four-character code; 0 for an audio file.</summary>
        public int VideoEncoder { get; set; }

        /// <summary>Video bits per second; 0 for an audio file.</summary>
        public int VideoBitrate { get; set; }

        /// <summary>The largest picture, landscape; empty for an audio file.</summary>
        public Size VideoSize { get; set; }

        /// <summary>The longest the encoded file may play; zero for no limit.</summary>
        public TimeSpan MaxDuration { get; set; }

        /// <summary>
        /// AAC in an M4A file (Apple platforms), or AMR narrow band for other phones.
        /// </summary>
        public static EPEncodeParams BuildAudioEncodeParams(MobilePlatformID platform)
        {
            switch (platform)
            {
                case MobilePlatformID.Apple:
                case MobilePlatformID.IOS:
                case MobilePlatformID.IOSCommon:
                case MobilePlatformID.iPhone:
                    return new EPEncodeParams()
                    {
                        FileFourCC = MediaUtils.MakeFourCC("M4A "),
                        SampleRate = 44100,
                        Channel = 2,
                        AudioBitrate = 128000,
                        AudioEncoder = MediaUtils.MakeFourCC("AAC "),
                        FormatExt = "m4a",
                    };
                default:
                    return new EPEncodeParams()
                    {
                        FileFourCC = MediaUtils.MakeFourCC("AMR "),
                        SampleRate = 8000,
                        Channel = 1,
                        AudioBitrate = 12200,
                        AudioEncoder = MediaUtils.MakeFourCC("AMR "),
                        FormatExt = "amr",
                    };
            }
        }

        /// <summary>
        /// The settings for the media type on the platform: audio settings for audio, otherwise
        /// H.264 with AAC in an MP4 file, its picture the screen turned landscape (640x480 when the
        /// screen size is unknown).
        /// </summary>
        public static EPEncodeParams Build(Size screenSize, MediaType mediaType, MobilePlatformID platform)
        {
            EPEncodeParams ep = BuildAudioEncodeParams(platform);
            if ((mediaType & MediaType.Video) != MediaType.Video)
            {
                return ep;
            }
            int width = Math.Max(screenSize.Width, screenSize.Height);
            int height = Math.Min(screenSize.Width, screenSize.Height);
            if (width <= 0 || height <= 0)
            {
                width = 640;
                height = 480;
            }
            ep.FileFourCC = MediaUtils.MakeFourCC("MP4 ");
            ep.FormatExt = "mp4";
            ep.VideoEncoder = MediaUtils.MakeFourCC("H264");
            ep.VideoSize = new Size(width, height);
            // About 3 bits a pixel a second at 30 frames, e.g. 1136x640 gives about 2.2 Mbit/s.
            ep.VideoBitrate = Math.Max(512000, Math.Min(4000000, width * height * 3));
            if (ep.AudioEncoder != MediaUtils.MakeFourCC("AAC "))
            {
                ep.SampleRate = 44100;
                ep.Channel = 2;
                ep.AudioBitrate = 128000;
                ep.AudioEncoder = MediaUtils.MakeFourCC("AAC ");
            }
            return ep;
        }
    }
}

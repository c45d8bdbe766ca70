using System;
using System.Drawing;
using System.IO;
using Syromex.COM;
using Syromex.Multimedia.MetaTags;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace Syromex.Multimedia.MediaInfo
{
    /// <summary>
    /// The media info server of this process: the length and streams of a file come from its
    /// container headers, its picture is the cover picture its tags hold (no frame is decoded).
    /// </summary>
    internal sealed class TagMediaInfo : IRemoteMediaInfo, IComObjectRegistration, IDisposable
    {
        public ComRegistrationConnectionType ConnectionType
        {
            get { return ComRegistrationConnectionType.InProcess; }
        }

        public IMediaFileInfo GetMediaInfo(string fileName, IFileProvider provider, FILE_TYPE fileType, DEC_MODEL model)
        {
            using (Stream stream = FullBufferedStream.Buffered(provider.OpenRead(FileOptions.RandomAccess)))
            using (TagLib.File file = StreamMetaFile.Open(fileName, stream))
            {
                TagLib.Properties properties = file.Properties;
                if (properties == null)
                {
                    return null;
                }
                IMediaAudioInfo audio = null;
                IMediaVideoInfo video = null;
                foreach (TagLib.ICodec codec in properties.Codecs)
                {
                    TagLib.IAudioCodec audioCodec = codec as TagLib.IAudioCodec;
                    if (audio == null && audioCodec != null)
                    {
                        audio = new MediaFileInfo(0, new Audio(audioCodec), null).DefaultAudioStream;
                    }
                    TagLib.IVideoCodec videoCodec = codec as TagLib.IVideoCodec;
                    if (video == null && videoCodec != null && videoCodec.VideoWidth > 0 && videoCodec.VideoHeight > 0)
                    {
                        video = new MediaFileInfo(0, null, new Video(videoCodec)).DefaultVideoStream;
                    }
                }
                if (audio == null && video == null)
                {
                    return null;
                }
                return new MediaFileInfo(properties.Duration.TotalSeconds, audio, video);
            }
        }

        public IMarshalBitmapData GetThumbnail(string fileName, IFileProvider provider, int width, int height, DEC_MODEL model, ref double time)
        {
            using (Stream stream = FullBufferedStream.Buffered(provider.OpenRead(FileOptions.RandomAccess)))
            using (TagLib.File file = StreamMetaFile.Open(fileName, stream))
            {
                foreach (TagLib.IPicture picture in file.Tag.Pictures)
                {
                    if (picture == null || picture.Data == null || picture.Data.Count == 0)
                    {
                        continue;
                    }
                    try
                    {
                        using (MemoryStream data = new MemoryStream(picture.Data.Data))
                        using (Image image = Image.FromStream(data))
                        using (Image fitted = Fit(image, width, height))
                        {
                            time = 0;
                            return MarshalBitmapData.FromImage(fitted);
                        }
                    }
                    catch (ArgumentException)
                    {
                        // Data that is no picture GDI+ reads: the next picture is tried.
                    }
                }
            }
            return null;
        }

        private static Image Fit(Image image, int width, int height)
        {
            if (width <= 0 || height <= 0 || (image.Width <= width && image.Height <= height))
            {
                return new Bitmap(image);
            }
            double scale = Math.Min((double)width / image.Width, (double)height / image.Height);
            return new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
        }

        public void Dispose()
        {
        }

        private sealed class Audio : IMediaAudioInfo
        {
            private readonly TagLib.IAudioCodec codec;

            public Audio(TagLib.IAudioCodec codec)
            {
                this.codec = codec;
            }

            public int Bitrate
            {
                get { return codec.AudioBitrate; }
            }

            public int SampleRate
            {
                get { return codec.AudioSampleRate; }
            }

            public int Channels
            {
                get { return codec.AudioChannels; }
            }

            /// <summary>
            /// The code of the codec: MP3 (MPEG layer 3), AAC and ALAC (MP4 sample entries), FLAC;
            /// 0 for the others.
            /// </summary>
            public uint FourCC
            {
                get
                {
                    if (codec is TagLib.Mpeg.AudioHeader)
                    {
                        return ((TagLib.Mpeg.AudioHeader)codec).AudioLayer == 3 ? (uint)MediaUtils.MakeFourCC("MP3 ") : 0u;
                    }
                    TagLib.Mpeg4.IsoAudioSampleEntry entry = codec as TagLib.Mpeg4.IsoAudioSampleEntry;
                    if (entry != null)
                    {
                        string type = entry.BoxType.ToString(TagLib.StringType.Latin1);
                        if (type == "mp4a") return (uint)MediaUtils.MakeFourCC("AAC ");
                        if (type == "alac") return (uint)MediaUtils.MakeFourCC("ALAC");
                        return 0u;
                    }
                    if (codec is TagLib.Flac.StreamHeader)
                    {
                        return (uint)MediaUtils.MakeFourCC("FLAC");
                    }
                    return 0u;
                }
            }
        }

        private sealed class Video : IMediaVideoInfo
        {
            private readonly TagLib.IVideoCodec codec;

            public Video(TagLib.IVideoCodec codec)
            {
                this.codec = codec;
            }

            public int Width
            {
                get { return codec.VideoWidth; }
            }

            public int Height
            {
                get { return codec.VideoHeight; }
            }
        }
    }
}

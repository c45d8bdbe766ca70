using System;
using System.Collections.Generic;

namespace Syromex.Multimedia.MetaTags
{
    /// <summary>
    /// The tags and stream properties of a media file read from its content (ID3, MP4 atoms,
    /// Vorbis comments...). Disposing it releases the file; the stream it was read from is left
    /// open for its owner.
    /// </summary>
    public class AbstractMetaFile : IDisposable
    {
        /// <summary>The MP4 media kinds (atom stik) of a movie and of a TV show episode.</summary>
        private const byte MovieKind = 9;
        private const byte TVShowKind = 10;

        private readonly TagLib.File file;
        private MetaProperties properties;

        public AbstractMetaFile(TagLib.File file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            this.file = file;
        }

        /// <summary>The tag of the file: the values of all its tags, the first one that has a value winning.</summary>
        public TagLib.Tag Tag
        {
            get { return file.Tag; }
        }

        /// <summary>The kinds of tags the file has.</summary>
        public TagLib.TagTypes TagTypes
        {
            get { return file.TagTypes; }
        }

        public MetaProperties Properties
        {
            get
            {
                if (properties == null)
                {
                    TagLib.Properties p = file.Properties;
                    MediaTypes types = MediaTypes.None;
                    TimeSpan duration = TimeSpan.Zero;
                    int bitrate = 0;
                    int sampleRate = 0;
                    if (p != null)
                    {
                        TagLib.MediaTypes found = p.MediaTypes;
                        if ((found & TagLib.MediaTypes.Audio) != 0) types |= MediaTypes.Audio;
                        if ((found & TagLib.MediaTypes.Video) != 0) types |= MediaTypes.Video;
                        if ((found & TagLib.MediaTypes.Photo) != 0) types |= MediaTypes.Photo;
                        if ((found & TagLib.MediaTypes.Text) != 0) types |= MediaTypes.Text;
                        duration = p.Duration;
                        bitrate = p.AudioBitrate;
                        sampleRate = p.AudioSampleRate;
                    }
                    switch (MediaKind())
                    {
                        case MovieKind:
                            types |= MediaTypes.Movie;
                            break;
                        case TVShowKind:
                            types |= MediaTypes.TVShow;
                            break;
                    }
                    properties = new MetaProperties(types, duration, bitrate, sampleRate);
                }
                return properties;
            }
        }

        /// <summary>
        /// The podcast and store fields of the file's tag of the given kinds (the first of them the
        /// file has that holds such fields); null when none does.
        /// </summary>
        public MetaTag GetTag(TagLib.TagTypes types)
        {
            foreach (TagLib.TagTypes type in new TagLib.TagTypes[] { TagLib.TagTypes.Apple, TagLib.TagTypes.Id3v2 })
            {
                if ((types & type) == type)
                {
                    TagLib.Tag tag = file.GetTag(type, false);
                    if (tag != null)
                    {
                        MetaTag meta = MetaTag.FromTag(tag);
                        if (meta != null)
                        {
                            return meta;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>The media kind of an MP4 file (atom stik); 0 for other files or when unset.</summary>
        private byte MediaKind()
        {
            TagLib.Mpeg4.AppleTag apple = file.GetTag(TagLib.TagTypes.Apple, false) as TagLib.Mpeg4.AppleTag;
            if (apple != null)
            {
                foreach (TagLib.Mpeg4.AppleDataBox box in apple.DataBoxes(new TagLib.ReadOnlyByteVector("stik")))
                {
                    if (box.Data != null && box.Data.Count > 0)
                    {
                        return box.Data[box.Data.Count - 1];
                    }
                }
            }
            return 0;
        }

        public void Dispose()
        {
            file.Dispose();
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    internal partial class PlayableMedia
    {
        /// <summary>
        /// Field storage for one track. Text tags live in properties rather than in fields, so
        /// Clone's dictionary copy covers them.
        /// </summary>
        public class MediaRecord : DataRecord
        {
            public long Id;
            public long SyncId;
            public string ArtworkId;
            public long AlbumId;
            public long ArtistId;
            public long GenreId;
            public long FileSize;
            public System.Drawing.Size Resolution;
            public double Duration;
            public int Rating;
            public int Season;
            public int Year;
            public int PlayCountUser;
            public int PlayCountRecent;
            public int SampleRate;
            public int Bitrate;
            public int BPM;
            public int TrackNumber;
            public int TrackCount;
            public bool Compilation;
            public int DiscNumber;
            public int DiscCount;
            public int EpisodeNumber;
            public int SkipCountUser;
            public int SkipCountRecent;
            public int Volume;
            public int MediaKind;
            public int AlbumRating;
            public int SkipWhenShuffling;
            public int RememberPlaybackPosition;
            public int AudioFormat;
            public SyncSource Source;
            public bool IsSynced;
            public string artwork_path;
            public long artwork_offset;
            public long artwork_length;
            public int artwork_format_id;
            /// <summary>
            /// Only MimeType, StoreMedium and properties start with values. The other fields keep
            /// their defaults until set.
            /// </summary>
            public string MimeType = string.Empty;
            public string Path;
            public string FileName;
            public string Extension;
            public string AlbumSort;
            public string ArtistSort;
            public string ComposerSort;
            public string TitleSort;
            public string AlbumArtistSort;
            public DateTime AddedTime;
            public DateTime ModifiedTime;
            public DateTime PlayedDate;
            public DateTime SkippedDate;
            public DateTime PurchasedDate;
            public DateTime ReleasedDate;
            public StoreMedium StoreMedium = StoreMedium.Phone;
            public MediaType MediaType;
            public MediaCategoryType Category;
            public bool is_video;
            /// <summary>
            /// Unique id of a ringtone in Ringtones.plist (its GUID).
            /// </summary>
            public string UID;
            public PropertyDictionary properties = new PropertyDictionary();

            private static readonly object idLock = new object();
            private static long lastId;

            public MediaRecord()
            {
            }

            /// <summary>
            /// Seconds since 1970, moved on by one when that id was already handed out, so media
            /// added in the same second get different ids.
            /// </summary>
            private static long NewId()
            {
                long id = (long)DateTimeUtils.ToEpoch1970(DateTime.Now);
                lock (idLock)
                {
                    if (id <= lastId)
                    {
                        id = lastId + 1;
                    }
                    lastId = id;
                }
                return id;
            }

            /// <summary>
            /// Fills a new record from a file name. "song.mp3" gives Title "song", FileName
            /// "song.mp3" and Extension "mp3". Any directory part is dropped.
            /// </summary>
            public void From(string fileName, MediaCategoryType category)
            {
                // Invalid characters become '_' before anything is derived, so Title and FileName
                // carry the replaced form.
                foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                {
                    if (c != '/' && c != '\\')
                    {
                        fileName = fileName.Replace(c, '_');
                    }
                }
                if (string.IsNullOrEmpty(System.IO.Path.GetExtension(fileName)))
                {
                    // Thrown before any field is set.
                    throw new ArgumentException("Error.ExceptionFileExt", "Error.File");
                }
                // Id doubles as the SyncId until a non-zero SyncId is set.
                this.Id = NewId();
                this.Title = System.IO.Path.GetFileNameWithoutExtension(fileName);
                this.FileName = System.IO.Path.GetFileName(fileName);
                this.Extension = System.IO.Path.GetExtension(fileName).TrimStart(new char[] { '.' });
                this.Category = category;
                // One read of the clock, so AddedTime and ModifiedTime start out equal.
                DateTime now = DateTime.Now;
                this.AddedTime = now;
                this.ModifiedTime = now;
                this.MimeType = MimeTypes.MimeTypeByExtension(this.Extension);
            }

            public override object Clone()
            {
                // The property dictionary is replaced with a copy, so the clone and the original
                // can't change each other's tags.
                MediaRecord mediaRecord = (MediaRecord)base.Clone();
                mediaRecord.properties = new PropertyDictionary(this.properties);
                return mediaRecord;
            }

            /// <summary>
            /// A missing tag reads as an empty string. A stored null reads back as null.
            /// </summary>
            protected string GetValue(MediaPropertyKind key)
            {
                string str;
                if (properties.TryGetValue(key, out str))
                {
                    return str;
                }
                return string.Empty;
            }

            /// <summary>
            /// Adds the tag or overwrites an existing one. A changed tag goes into a copy of the
            /// dictionary, so a shallow copy of the record (the accepted data of its item) keeps
            /// the old tags and the change shows.
            /// </summary>
            protected void SetValue(MediaPropertyKind key, string value)
            {
                string old;
                if (properties.TryGetValue(key, out old) && old == value)
                {
                    return;
                }
                PropertyDictionary changed = new PropertyDictionary(properties);
                changed[key] = value;
                properties = changed;
            }

            public string Title
            {
                get
                {
                    return this.GetValue(MediaPropertyKind.Title);
                }
                set
                {
                    this.SetValue(MediaPropertyKind.Title, value);
                }
            }

            public string Grouping
            {
                get
                {
                    return this.GetValue(MediaPropertyKind.Grouping);
                }
                set
                {
                    this.SetValue(MediaPropertyKind.Grouping, value);
                }
            }

            public string Comment
            {
                get
                {
                    return this.GetValue(MediaPropertyKind.Comment);
                }
                set
                {
                    this.SetValue(MediaPropertyKind.Comment, value);
                }
            }

            public string Copyright
            {
                get
                {
                    return this.GetValue(MediaPropertyKind.Copyright);
                }
                set
                {
                    this.SetValue(MediaPropertyKind.Copyright, value);
                }
            }

            public string Artist
            {
                get
                {
                    return this.GetValue(MediaPropertyKind.Artist);
                }
                set
                {
                    this.SetValue(MediaPropertyKind.Artist, value);
                }
            }

            public string Album
            {
                get
                {
                    return this.GetValue(MediaPropertyKind.Album);
                }
                set
                {
                    this.SetValue(MediaPropertyKind.Album, value);
                }
            }

            public string AlbumArtist
            {
                get
                {
                    return this.GetValue(MediaPropertyKind.AlbumArtist);
                }
                set
                {
                    this.SetValue(MediaPropertyKind.AlbumArtist, value);
                }
            }

            public string Genre
            {
                get
                {
                    return this.GetValue(MediaPropertyKind.Genre);
                }
                set
                {
                    this.SetValue(MediaPropertyKind.Genre, value);
                }
            }

            public string Description
            {
                get
                {
                    return this.GetValue(MediaPropertyKind.Description);
                }
                set
                {
                    this.SetValue(MediaPropertyKind.Description, value);
                }
            }

            public string Composer
            {
                get
                {
                    return this.GetValue(MediaPropertyKind.Composer);
                }
                set
                {
                    this.SetValue(MediaPropertyKind.Composer, value);
                }
            }

            public string FeedURL
            {
                get
                {
                    return this.GetValue(MediaPropertyKind.FeedURL);
                }
                set
                {
                    this.SetValue(MediaPropertyKind.FeedURL, value);
                }
            }

            /// <summary>
            /// Text tags keyed by MediaPropertyKind.
            /// </summary>
            public class PropertyDictionary : IMediaPropertyDictionary
            {
                private Dictionary<MediaPropertyKind, string> properties;

                public PropertyDictionary()
                {
                    this.properties = new Dictionary<MediaPropertyKind, string>();
                }

                public PropertyDictionary(PropertyDictionary source)
                {
                    // Copies the entries. The strings are immutable, so the copy is independent.
                    this.properties = new Dictionary<MediaPropertyKind, string>(source.properties);
                }

                public ICollection Keys
                {
                    get
                    {
                        return this.properties.Keys;
                    }
                }

                public ICollection Values
                {
                    get
                    {
                        return  this.properties.Values;
                    }
                }

                public string this[MediaPropertyKind key]
                {
                    get
                    {
                        // Throws KeyNotFoundException for a missing key, unlike GetValue and
                        // TryGetValue.
                        return this.properties[key];
                    }
                    set
                    {
                        this.properties[key] = value;
                    }
                }

                public int Count
                {
                    get
                    {
                        return this.properties.Count;
                    }
                }

                public bool IsSynchronized
                {
                    get
                    {
                        return ((ICollection)this.properties).IsSynchronized;
                    }
                }

                public object SyncRoot
                {
                    get
                    {
                        return ((ICollection)this.properties).SyncRoot;
                    }
                }

                internal string GetValue(MediaPropertyKind key)
                {
                    string str;
                    if (this.TryGetValue(key, out str))
                    {
                        return str;
                    }
                    return string.Empty;
                }

                public bool TryGetValue(MediaPropertyKind key, out string value)
                {
                    return this.properties.TryGetValue(key, out value);
                }

                public void Add(MediaPropertyKind kind, string value)
                {
                    // Throws ArgumentException if the key already exists. The indexer overwrites
                    // instead.
                    this.properties.Add(kind, value);
                }

                public bool Contains(MediaPropertyKind key)
                {
                    return this.properties.ContainsKey(key);
                }

                public IDictionaryEnumerator GetEnumerator()
                {
                    return this.properties.GetEnumerator();
                }

                public void Remove(MediaPropertyKind key)
                {
                    // A missing key is ignored.
                    bool flag = this.properties.Remove(key);
                }

                public void CopyTo(Array array, int index)
                {
                    ((ICollection)this.properties).CopyTo(array, index);
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return ((IEnumerable)this.properties).GetEnumerator();
                }
            }
        }
    }
}

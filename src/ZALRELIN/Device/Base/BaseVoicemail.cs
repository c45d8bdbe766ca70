using System;
using System.IO;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A voicemail: its data live in the record, its audio in a local file (Record.LocalPath).
    /// </summary>
    public abstract class BaseVoicemail<TRecord> : DataItem<TRecord>
        where TRecord : IOSVoicemailRecord, new()
    {
        protected BaseVoicemail()
            : base(new TRecord())
        {
        }

        protected BaseVoicemail(TRecord record)
            : base(record)
        {
        }

        /// <summary>
        /// Copies the description and the local audio file of another voicemail. Sources of other
        /// kinds leave it as it was.
        /// </summary>
        public virtual void Assign(object source)
        {
            BaseVoicemail<TRecord> voicemail = source as BaseVoicemail<TRecord>;
            if (voicemail == null || ReferenceEquals(voicemail, this))
            {
                return;
            }
            Record.Title = voicemail.Record.Title;
            Record.Artist = voicemail.Record.Artist;
            Record.Album = voicemail.Record.Album;
            Record.Genre = voicemail.Record.Genre;
            Record.Year = voicemail.Record.Year;
            Record.Size = voicemail.Record.Size;
            Record.LocalPath = voicemail.Record.LocalPath;
        }

        /// <summary>
        /// Path of the local copy of the audio file. With <paramref name="create"/> a voicemail that
        /// has none gets one in the temporary folder (named by its file name), and the folder of the
        /// path is created; without it the path may be empty.
        /// </summary>
        public string GetLocalPath(bool create)
        {
            string path = Record.LocalPath;
            if (create)
            {
                if (string.IsNullOrEmpty(path))
                {
                    string name = string.IsNullOrEmpty(Record.FileName) ? Id.ToString() + "." + Extension : Record.FileName;
                    path = Path.Combine(Path.Combine(Path.GetTempPath(), "Voicemail"), name);
                    Record.LocalPath = path;
                }
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            return path;
        }

        public long Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public string Number
        {
            get { return Record.Number; }
            set { Record.Number = value; }
        }

        public string Name
        {
            get { return Record.Name; }
            set { Record.Name = value; }
        }

        public VoicemailState State
        {
            get { return Record.State; }
            set { Record.State = value; }
        }

        /// <summary>Play time in seconds.</summary>
        public double Duration
        {
            get { return Record.Duration; }
            set { Record.Duration = value; }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
            set { Record.AddedTime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
            set { Record.ModifiedTime = value; }
        }

        /// <summary>Size in bytes of the audio file.</summary>
        public long Size
        {
            get { return Record.Size; }
            set { Record.Size = value; }
        }

        /// <summary>Extension of the audio file, without the dot.</summary>
        public string Extension
        {
            get { return Record.Extension; }
        }

        /// <summary>A voicemail is a voice recording.</summary>
        public MediaCategoryType Category
        {
            get { return MediaCategoryType.VoiceMemo; }
        }

        public string Artist
        {
            get { return Record.Artist; }
            set { Record.Artist = value; }
        }

        public string Album
        {
            get { return Record.Album; }
            set { Record.Album = value; }
        }

        public string Genre
        {
            get { return Record.Genre; }
            set { Record.Genre = value; }
        }

        public int Year
        {
            get { return Record.Year; }
            set { Record.Year = value; }
        }
    }
}

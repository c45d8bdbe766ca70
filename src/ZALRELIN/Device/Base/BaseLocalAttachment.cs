using System;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Message attachment whose file can be copied to the local machine. Its description lives
    /// in the record; the local copy and the thumbnail are read from the local paths.
    /// </summary>
    public abstract class BaseLocalAttachment<TRecord> : DataItem<TRecord>, ILocalAttachment
        where TRecord : BaseAttachmentRecord, new()
    {
        protected BaseLocalAttachment()
        {
        }

        protected BaseLocalAttachment(TRecord record)
            : base(record)
        {
        }

        /// <summary>
        /// Copies the description (title, name, type, paths) of another local attachment.
        /// Sources of other kinds leave it as it was.
        /// </summary>
        public virtual void Assign(object source)
        {
            ILocalAttachment attachment = source as ILocalAttachment;
            if (attachment == null || ReferenceEquals(attachment, this))
            {
                return;
            }
            BaseAttachmentRecord src = attachment.AttachmentRecord;
            Record.title = src.title;
            Record.fileName = src.fileName;
            Record.extension = src.extension;
            Record.mimeType = src.mimeType;
            Record.mediaType = src.mediaType;
            Record.localpath = src.localpath;
            Record.localthumb = src.localthumb;
            Record.duration = src.duration;
            Record.data = src.data;
        }

        /// <summary>
        /// Thumbnail from the local copy: the local thumbnail file when there is one, otherwise
        /// the local file of an image. It is scaled to fit the resolution, keeping its aspect
        /// ratio. Null when neither file gives an image.
        /// </summary>
        public virtual Image GetThumbnailImage(Size resolution)
        {
            string source = null;
            if (!string.IsNullOrEmpty(Record.localthumb) && File.Exists(Record.localthumb))
            {
                source = Record.localthumb;
            }
            else if (MediaType == MediaType.Image && !string.IsNullOrEmpty(LocalPath) && File.Exists(LocalPath))
            {
                source = LocalPath;
            }
            if (source == null)
            {
                return null;
            }
            try
            {
                using (Image image = Image.FromFile(source))
                {
                    return Fit(image, resolution);
                }
            }
            catch (OutOfMemoryException)
            {
                // GDI+ reports a file that is not an image as out of memory.
                return null;
            }
        }

        private static Image Fit(Image image, Size resolution)
        {
            if (resolution.Width <= 0 || resolution.Height <= 0 ||
                (image.Width <= resolution.Width && image.Height <= resolution.Height))
            {
                return new Bitmap(image);
            }
            double scale = Math.Min((double)resolution.Width / image.Width, (double)resolution.Height / image.Height);
            int width = Math.Max(1, (int)(image.Width * scale));
            int height = Math.Max(1, (int)(image.Height * scale));
            return new Bitmap(image, width, height);
        }

        public string Title
        {
            get { return Record.title; }
            set { Record.title = value; }
        }

        public string FileName
        {
            get { return Record.fileName; }
            set { Record.fileName = value; }
        }

        /// <summary>
        /// Extension without its dot; when none was stored it is taken from the file name.
        /// </summary>
        public string Extension
        {
            get
            {
                if (string.IsNullOrEmpty(Record.extension) && !string.IsNullOrEmpty(Record.fileName))
                {
                    return System.IO.Path.GetExtension(Record.fileName).TrimStart('.');
                }
                return Record.extension;
            }
            set { Record.extension = value; }
        }

        public string MimeType
        {
            get { return Record.mimeType; }
            set { Record.mimeType = value; }
        }

        public MediaType MediaType
        {
            get { return Record.mediaType; }
            set { Record.mediaType = value; }
        }

        /// <summary>Path of the file on the device.</summary>
        public string Path
        {
            get { return Record.path; }
            set { Record.path = value; }
        }

        /// <summary>Path of the local copy.</summary>
        public virtual string LocalPath
        {
            get { return Record.localpath; }
            set { Record.localpath = value; }
        }

        /// <summary>Path of the preview image on the device.</summary>
        public string PreviewPath
        {
            get { return Record.previewPath; }
            set { Record.previewPath = value; }
        }

        /// <summary>
        /// True when the attachment is a file (it has a file name or a path), false for inline
        /// data.
        /// </summary>
        public bool IsFile
        {
            get { return !string.IsNullOrEmpty(Record.fileName) || !string.IsNullOrEmpty(Record.path); }
        }

        /// <summary>
        /// Size of the local copy in bytes; 0 when there is none.
        /// </summary>
        public long LocalFileSize
        {
            get
            {
                string localPath = LocalPath;
                if (string.IsNullOrEmpty(localPath))
                {
                    return 0;
                }
                FileInfo info = new FileInfo(localPath);
                return info.Exists ? info.Length : 0;
            }
        }

        public TimeSpan Duration
        {
            get { return TimeSpan.FromSeconds(Record.duration); }
        }

        public IAttachmentData Data
        {
            get { return Record.data; }
        }

        BaseAttachmentRecord ILocalAttachment.AttachmentRecord
        {
            get { return Record; }
        }
    }
}

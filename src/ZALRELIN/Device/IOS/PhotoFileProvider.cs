using System.Drawing.Imaging;
using System.IO;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A file of a photo as the source of its content: the content comes from another provider
    /// (the device file, a local copy or the backup copy), the name is the file's own. A backup
    /// copy is named by its file id, without an extension, so the photo's file name is given for
    /// it. With toJpeg a HEIF file is read as a JPEG (named .JPG); when it can't be decoded it is
    /// read as it is.
    /// </summary>
    internal class PhotoFileProvider : IFileProvider
    {
        private readonly Photo photo;
        private readonly IFileProvider source;
        private readonly bool toJpeg;

        public PhotoFileProvider(Photo photo, IFileProvider source, bool toJpeg)
        {
            this.photo = photo;
            this.source = source;
            this.toJpeg = toJpeg;
        }

        public Photo Photo
        {
            get { return photo; }
        }

        /// <summary>
        /// The provider the content is read from.
        /// </summary>
        protected virtual IFileProvider Source
        {
            get { return source; }
        }

        public bool Exists
        {
            get
            {
                IFileProvider s = Source;
                return s != null && s.Exists;
            }
        }

        /// <summary>
        /// The size in bytes of the stored file (before any conversion).
        /// </summary>
        public long Length
        {
            get
            {
                IFileProvider s = Source;
                return s != null ? s.Length : 0L;
            }
        }

        /// <summary>
        /// The name of the stored file: the source's, or the photo's file name for a source named
        /// without an extension.
        /// </summary>
        protected virtual string StoredName
        {
            get
            {
                string name = Source.GetFileName();
                return string.IsNullOrEmpty(Path.GetExtension(name)) ? photo.FileName : name;
            }
        }

        public string GetFileName()
        {
            string name = StoredName;
            if (ConvertsToJpeg(name))
            {
                name = UnixPath.ChangeExtension(name, "JPG");
            }
            return name;
        }

        public Stream OpenRead(FileOptions options)
        {
            IFileProvider s = Source;
            if (!ConvertsToJpeg(StoredName))
            {
                return s.OpenRead(options);
            }
            MemoryStream jpeg = new MemoryStream();
            using (Stream heif = s.OpenRead(options))
            {
                if (HEIF.ConvertTo(heif, jpeg, ImageFormat.Jpeg))
                {
                    jpeg.Position = 0;
                    return jpeg;
                }
            }
            jpeg.Dispose();
            return s.OpenRead(options);
        }

        private bool ConvertsToJpeg(string name)
        {
            return toJpeg && HEIF.IsHEICFile(name);
        }
    }
}

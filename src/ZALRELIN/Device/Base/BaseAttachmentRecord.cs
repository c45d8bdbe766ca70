using System;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Row of a message attachment: what the file is (title, name, MIME and media type), where it
    /// lives on the device (path, preview) and where its local copy is (localpath, localthumb).
    /// The attachment records of every message store derive from it.
    /// </summary>
    public class BaseAttachmentRecord : DataRecord
    {
        public int id;
        public string title;
        public string fileName;
        public string extension;
        public string mimeType;
        public MediaType mediaType;
        /// <summary>Path of the file on the device.</summary>
        public string path;
        /// <summary>Path of the local copy of the file.</summary>
        public string localpath;
        /// <summary>Path of the preview image on the device.</summary>
        public string previewPath;
        /// <summary>Path of the local copy of the thumbnail.</summary>
        public string localthumb;
        /// <summary>Play time in seconds of an audio or video attachment.</summary>
        public double duration;
        /// <summary>Inline content of an attachment that is not a file.</summary>
        public IAttachmentData data;

        /// <summary>
        /// Describes a new attachment; the extension is taken from the file name.
        /// </summary>
        public void From(string title, string fileName, string mimeType, MediaType mediaType)
        {
            this.title = title;
            this.fileName = fileName;
            this.mimeType = mimeType;
            this.mediaType = mediaType;
            this.extension = GetExtension(fileName);
        }

        /// <summary>
        /// Describes a new attachment from a local file: its name is the title, and the MIME type
        /// comes from the name.
        /// </summary>
        public void From(string filePath)
        {
            string name = System.IO.Path.GetFileName(filePath);
            this.localpath = filePath;
            this.title = name;
            this.fileName = name;
            this.extension = GetExtension(name);
            this.mimeType = MimeTypes.MimeTypeByFileName(name);
        }

        private static string GetExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }
            return System.IO.Path.GetExtension(fileName).TrimStart('.');
        }
    }
}

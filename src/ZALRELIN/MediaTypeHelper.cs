using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ZALRELIN
{
    /// <summary>
    /// The media type of a file from its extension: Picture, Video, Audio, or a kind of Document
    /// (Doc for text and office files, Ebook, EFile for archives and other app files, Other for
    /// any other extension). No extension gives Unknown.
    /// </summary>
    public static class MediaTypeHelper
    {
        private static readonly Dictionary<string, MediaType> types = Build();

        private static Dictionary<string, MediaType> Build()
        {
            Dictionary<string, MediaType> d = new Dictionary<string, MediaType>(StringComparer.OrdinalIgnoreCase);
            Add(d, MediaType.Picture, "jpg jpeg png gif bmp wbmp tif tiff heic heif cr2 nef arw dng webp");
            Add(d, MediaType.Video, "mov mp4 m4v 3gp avi mkv wmv");
            Add(d, MediaType.Audio, "mp3 m4a m4b m4r aac wav aif aiff amr caf flac");
            Add(d, MediaType.Doc, "txt pdf doc docx xls xlsx ppt pptx rtf csv htm html");
            Add(d, MediaType.Ebook, "epub ibooks mobi azw");
            Add(d, MediaType.EFile, "numbers pages key vsd vsdx zip rar 7z");
            return d;
        }

        private static void Add(Dictionary<string, MediaType> d, MediaType type, string extensions)
        {
            foreach (string ext in extensions.Split(' '))
                d[ext] = type;
        }

        /// <summary>The media type of an extension, given with or without its dot.</summary>
        public static MediaType MediaTypeByExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return MediaType.Unknown;
            string ext = extension.TrimStart('.');
            if (ext.Length == 0)
                return MediaType.Unknown;
            MediaType type;
            return types.TryGetValue(ext, out type) ? type : MediaType.Other;
        }
    }
}

using System;
using System.Collections.Generic;

namespace ZALRELIN.Common
{
    /// <summary>
    /// MIME types and Apple uniform type identifiers (UTIs, as message attachments carry them) of
    /// file extensions. An unknown extension gives "application/octet-stream" and "public.data".
    /// </summary>
    public static class MimeTypes
    {
        public const string DefaultMimeType = "application/octet-stream";
        public const string DefaultUTI = "public.data";

        private static readonly Dictionary<string, string> mimeByExt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> utiByExt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> utiByMime = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static MimeTypes()
        {
            // extension, MIME type, UTI; the first extension of a MIME type gives its UTI.
            Add("jpg", "image/jpeg", "public.jpeg");
            Add("jpeg", "image/jpeg", "public.jpeg");
            Add("png", "image/png", "public.png");
            Add("gif", "image/gif", "com.compuserve.gif");
            Add("bmp", "image/bmp", "com.microsoft.bmp");
            Add("tif", "image/tiff", "public.tiff");
            Add("tiff", "image/tiff", "public.tiff");
            Add("heic", "image/heic", "public.heic");
            Add("heif", "image/heif", "public.heif");
            Add("webp", "image/webp", "org.webmproject.webp");
            Add("mov", "video/quicktime", "com.apple.quicktime-movie");
            Add("mp4", "video/mp4", "public.mpeg-4");
            Add("m4v", "video/x-m4v", "com.apple.m4v-video");
            Add("3gp", "video/3gpp", "public.3gpp");
            Add("avi", "video/avi", "public.avi");
            Add("mp3", "audio/mpeg", "public.mp3");
            Add("m4a", "audio/x-m4a", "com.apple.m4a-audio");
            Add("m4r", "audio/x-m4r", "com.apple.mpeg-4-ringtone");
            Add("m4b", "audio/x-m4b", "com.apple.protected-mpeg-4-audio-b");
            Add("aac", "audio/aac", "public.aac-audio");
            Add("wav", "audio/wav", "com.microsoft.waveform-audio");
            Add("aif", "audio/aiff", "public.aiff-audio");
            Add("aiff", "audio/aiff", "public.aiff-audio");
            Add("amr", "audio/amr", "org.3gpp.adaptive-multi-rate-audio");
            Add("caf", "audio/x-caf", "com.apple.coreaudio-format");
            Add("txt", "text/plain", "public.plain-text");
            Add("htm", "text/html", "public.html");
            Add("html", "text/html", "public.html");
            Add("vcf", "text/vcard", "public.vcard");
            Add("ics", "text/calendar", "com.apple.ical.ics");
            Add("xml", "text/xml", "public.xml");
            Add("plist", "application/x-plist", "com.apple.property-list");
            Add("json", "application/json", "public.json");
            Add("pdf", "application/pdf", "com.adobe.pdf");
            Add("rtf", "application/rtf", "public.rtf");
            Add("doc", "application/msword", "com.microsoft.word.doc");
            Add("docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "org.openxmlformats.wordprocessingml.document");
            Add("xls", "application/vnd.ms-excel", "com.microsoft.excel.xls");
            Add("xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "org.openxmlformats.spreadsheetml.sheet");
            Add("ppt", "application/vnd.ms-powerpoint", "com.microsoft.powerpoint.ppt");
            Add("pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation", "org.openxmlformats.presentationml.presentation");
            Add("zip", "application/zip", "public.zip-archive");
            Add("epub", "application/epub+zip", "org.idpf.epub-container");
            Add("ipa", "application/octet-stream", "com.apple.itunes.ipa");
        }

        private static void Add(string ext, string mime, string uti)
        {
            mimeByExt[ext] = mime;
            utiByExt[ext] = uti;
            if (!utiByMime.ContainsKey(mime))
                utiByMime[mime] = uti;
        }

        private static string Lookup(Dictionary<string, string> table, string key, string fallback)
        {
            string value;
            if (string.IsNullOrEmpty(key) || !table.TryGetValue(key.Trim().TrimStart('.'), out value))
                return fallback;
            return value;
        }

        /// <summary>MIME type of an extension, given with or without its dot.</summary>
        public static string MimeTypeByExtension(string extension)
        {
            return Lookup(mimeByExt, extension, DefaultMimeType);
        }

        /// <summary>MIME type of a file name, from its extension.</summary>
        public static string MimeTypeByFileName(string fileName)
        {
            return MimeTypeByExtension(System.IO.UnixPath.GetExtension(fileName));
        }

        /// <summary>UTI of an extension, given with or without its dot.</summary>
        public static string UTIByExtension(string extension)
        {
            return Lookup(utiByExt, extension, DefaultUTI);
        }

        /// <summary>UTI of a MIME type; an unknown one gives the UTI of its family (public.image, public.movie, public.audio, public.text) or public.data.</summary>
        public static string UTIByMimeType(string mimeType)
        {
            string uti;
            if (string.IsNullOrEmpty(mimeType))
                return DefaultUTI;
            if (utiByMime.TryGetValue(mimeType.Trim(), out uti))
                return uti;
            if (mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                return "public.image";
            if (mimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
                return "public.movie";
            if (mimeType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase))
                return "public.audio";
            if (mimeType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
                return "public.text";
            return DefaultUTI;
        }
    }
}

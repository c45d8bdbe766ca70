using System.Text;

namespace System.IO
{
    /// <summary>
    /// Paths on the device (AFC paths, backup domain paths): parts are joined and split on '/'
    /// whatever the host system, which System.IO.Path does not do on Windows. Null stays null, as
    /// with System.IO.Path.
    /// </summary>
    public static class UnixPath
    {
        public const char DirectorySeparatorChar = '/';

        /// <summary>
        /// Joins the parts with exactly one '/' between them. Null and empty parts are skipped; a
        /// leading '/' of the first part is kept (absolute path), a part starting with '/' is
        /// appended below the parts before it, not taken as a new root.
        /// </summary>
        public static string Combine(params string[] paths)
        {
            if (paths == null)
                throw new ArgumentNullException("paths");
            StringBuilder sb = new StringBuilder();
            foreach (string part in paths)
            {
                if (string.IsNullOrEmpty(part))
                    continue;
                if (sb.Length == 0)
                {
                    sb.Append(part);
                    continue;
                }
                string p = part.TrimStart(DirectorySeparatorChar);
                if (p.Length == 0)
                    continue;
                if (sb[sb.Length - 1] != DirectorySeparatorChar)
                    sb.Append(DirectorySeparatorChar);
                sb.Append(p);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The path without its last part: "a/b/c" gives "a/b", "/a" gives "/", "a" gives an empty
        /// string, and "/" (the root, which has no parent) gives null.
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (path == null)
                return null;
            if (path == "/")
                return null;
            int i = path.LastIndexOf(DirectorySeparatorChar);
            if (i < 0)
                return string.Empty;
            if (i == 0)
                return "/";
            return path.Substring(0, i);
        }

        /// <summary>The last part of the path, after the last '/'.</summary>
        public static string GetFileName(string path)
        {
            if (path == null)
                return null;
            int i = path.LastIndexOf(DirectorySeparatorChar);
            return i < 0 ? path : path.Substring(i + 1);
        }

        /// <summary>
        /// The file name only, split on '/' alone: a ':' in the name (a volume separator to
        /// System.IO.Path on Windows) stays part of it, as the device allows it in names.
        /// </summary>
        public static string GetFileNameExceptVolumeSeparatorChar(string path)
        {
            return GetFileName(path);
        }

        /// <summary>
        /// The extension of the file name with its dot (".jpg"), or an empty string when the name
        /// has none or ends with the dot.
        /// </summary>
        public static string GetExtension(string path)
        {
            if (path == null)
                return null;
            string name = GetFileName(path);
            int i = name.LastIndexOf('.');
            if (i < 0 || i == name.Length - 1)
                return string.Empty;
            return name.Substring(i);
        }

        /// <summary>The extension without its dot ("jpg"); empty when there is none.</summary>
        public static string GetExtensionWithoutDot(string path)
        {
            string ext = GetExtension(path);
            return string.IsNullOrEmpty(ext) ? ext : ext.Substring(1);
        }

        /// <summary>The file name without its extension.</summary>
        public static string GetFileNameWithoutExtension(string path)
        {
            if (path == null)
                return null;
            string name = GetFileName(path);
            int i = name.LastIndexOf('.');
            return i < 0 ? name : name.Substring(0, i);
        }

        /// <summary>
        /// Replaces the extension of the file name (adds one when there is none); a null or empty
        /// extension removes it. The extension may be given with or without its dot.
        /// </summary>
        public static string ChangeExtension(string path, string extension)
        {
            if (path == null)
                return null;
            string name = GetFileName(path);
            int i = name.LastIndexOf('.');
            string stem = i < 0 ? path : path.Substring(0, path.Length - name.Length + i);
            return CombineExtension(stem, extension);
        }

        /// <summary>
        /// Appends the extension to the name with one dot between ("a" and "m4r" or ".m4r" give
        /// "a.m4r"); a null or empty extension leaves the name as it is.
        /// </summary>
        public static string CombineExtension(string fileName, string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return fileName;
            return (fileName ?? string.Empty).TrimEnd('.') + "." + extension.TrimStart('.');
        }

        /// <summary>Turns Windows separators ('\') into '/'.</summary>
        public static string ReplaceDirectorySeparatorChars(string path)
        {
            return path == null ? null : path.Replace('\\', DirectorySeparatorChar);
        }

        /// <summary>
        /// Writes accented Latin letters of a file name in decomposed form (e followed by the
        /// combining accent), the form the device's file system keeps names in, so that a path
        /// hashed here matches the path the device hashes.
        /// </summary>
        public static string ReplaceLatinEncodingName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            return name.Normalize(NormalizationForm.FormD);
        }
    }
}

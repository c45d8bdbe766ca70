using System.Collections.Generic;
using System.Text;

namespace System.IO
{
    /// <summary>
    /// Local paths (the host's file system): joining that tolerates missing parts, extensions, and
    /// names made safe to create as files. Device paths go through <see cref="UnixPath"/>.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Characters replaced in a file name: those the host refuses plus those Windows refuses,
        /// so a name made here can be created on either.
        /// </summary>
        private static readonly char[] invalidFileNameChars = BuildInvalidChars(Path.GetInvalidFileNameChars(), "<>:\"/\\|?*");

        /// <summary>Characters replaced in a path: as for a name, but separators and ':' stay.</summary>
        private static readonly char[] invalidPathChars = BuildInvalidChars(Path.GetInvalidPathChars(), "<>\"|?*");

        private static char[] BuildInvalidChars(char[] hostChars, string windowsChars)
        {
            HashSet<char> set = new HashSet<char>(hostChars);
            foreach (char c in windowsChars)
                set.Add(c);
            for (char c = '\0'; c < ' '; c++)
                set.Add(c);
            char[] result = new char[set.Count];
            set.CopyTo(result);
            return result;
        }

        /// <summary>
        /// Joins the parts as Path.Combine does, but skips null and empty parts, and a part that
        /// starts with a separator goes below the parts before it instead of replacing them.
        /// </summary>
        public static string Combine(params string[] paths)
        {
            if (paths == null)
                throw new ArgumentNullException("paths");
            string result = string.Empty;
            foreach (string part in paths)
            {
                if (string.IsNullOrEmpty(part))
                    continue;
                if (result.Length == 0)
                    result = part;
                else
                    result = Path.Combine(result, part.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            }
            return result;
        }

        /// <summary>
        /// Appends the extension with one dot between; it may be given with or without its dot, and
        /// a null or empty one leaves the name as it is.
        /// </summary>
        public static string CombineExtension(string fileName, string extension)
        {
            return UnixPath.CombineExtension(fileName, extension);
        }

        /// <summary>The extension without its dot ("jpg"); empty when there is none.</summary>
        public static string GetExtensionWithoutDot(string path)
        {
            if (path == null)
                return null;
            string ext = Path.GetExtension(path);
            return string.IsNullOrEmpty(ext) ? string.Empty : ext.TrimStart('.');
        }

        /// <summary>Replaces every character that can't be in a file name with <paramref name="newChar"/>.</summary>
        public static string ReplaceFileNameInvalidChars(string fileName, char newChar)
        {
            return Replace(fileName, invalidFileNameChars, newChar);
        }

        /// <summary>
        /// Replaces every character that can't be in a path with <paramref name="newChar"/>;
        /// separators are kept.
        /// </summary>
        public static string ReplacePathInvalidChars(string path, char newChar)
        {
            return Replace(path, invalidPathChars, newChar);
        }

        private static string Replace(string value, char[] invalid, char newChar)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(invalid) < 0)
                return value;
            StringBuilder sb = new StringBuilder(value);
            for (int i = 0; i < sb.Length; i++)
            {
                if (Array.IndexOf(invalid, sb[i]) >= 0)
                    sb[i] = newChar;
            }
            return sb.ToString();
        }
    }
}

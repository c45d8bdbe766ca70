using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The path rules of a Unix file system, such as the device's: '/' separates the parts and
    /// names are case-sensitive.
    /// </summary>
    public class UnixPathUtilsBase : IFileSystemPathUtils
    {
        /// <summary>
        /// The rules keep no state, so one instance serves every caller.
        /// </summary>
        public static readonly UnixPathUtilsBase Instance = new UnixPathUtilsBase();

        protected UnixPathUtilsBase()
        {
        }

        /// <summary>
        /// Compares case-sensitively; a trailing '/' and doubled separators do not count, so
        /// "/var/mobile/" equals "/var//mobile". Two null or empty paths are equal.
        /// </summary>
        public virtual bool PathEqual(string path1, string path2)
        {
            return string.Equals(Normalize(path1), Normalize(path2), StringComparison.Ordinal);
        }

        public virtual string Combine(string path1, string path2)
        {
            return System.IO.UnixPath.Combine(path1, path2);
        }

        public virtual string CombineExtension(string fileName, string extension)
        {
            return System.IO.UnixPath.CombineExtension(fileName, extension);
        }

        public virtual string GetExtension(string path)
        {
            return System.IO.UnixPath.GetExtension(path);
        }

        /// <summary>
        /// The first part of a relative path: "Media/x/y" gives "Media"; a bare name gives an
        /// empty string.
        /// </summary>
        public virtual string GetRootDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            string relative = path.TrimStart('/');
            int i = relative.IndexOf('/');
            return i < 0 ? string.Empty : relative.Substring(0, i);
        }

        public virtual string ReplaceDirectorySeparatorChars(string path)
        {
            return System.IO.UnixPath.ReplaceDirectorySeparatorChars(path);
        }

        /// <summary>
        /// Replaces the characters that can't be in a path on the host with
        /// <paramref name="newChar"/>; separators are kept.
        /// </summary>
        public virtual string ReplacePathInvalidChars(string path, char newChar)
        {
            return System.IO.PathUtils.ReplacePathInvalidChars(path, newChar);
        }

        public virtual char DirectorySeparatorChar
        {
            get { return '/'; }
        }

        public virtual string GetDirectoryName(string path)
        {
            return System.IO.UnixPath.GetDirectoryName(path);
        }

        public virtual string ChangeExtension(string path, string extension)
        {
            return System.IO.UnixPath.ChangeExtension(path, extension);
        }

        private static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            string[] parts = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string joined = string.Join("/", parts);
            return path[0] == '/' ? "/" + joined : joined;
        }
    }
}

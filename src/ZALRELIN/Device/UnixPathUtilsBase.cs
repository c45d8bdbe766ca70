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

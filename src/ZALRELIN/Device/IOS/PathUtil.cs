using System.IO;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Helpers for local file paths.
    /// </summary>
    public static class PathUtil
    {
        /// <summary>
        /// The path of the file with the given name in the same folder as <paramref name="path"/>.
        /// </summary>
        public static string GetSiblingPath(string path, string siblingName)
        {
            string directory = Path.GetDirectoryName(path);
            return string.IsNullOrEmpty(directory) ? siblingName : Path.Combine(directory, siblingName);
        }
    }
}

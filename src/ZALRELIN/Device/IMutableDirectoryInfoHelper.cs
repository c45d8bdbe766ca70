namespace ZALRELIN.Device
{
    /// <summary>
    /// File operations on a directory, by a path relative to it.
    /// </summary>
    public static class IMutableDirectoryInfoHelper
    {
        public static bool FileExists(this IMutableDirectoryInfo directory, string fileName)
        {
            return directory.GetFile(fileName).Exists;
        }

        /// <summary>
        /// Deletes the file when it is there; a missing file is not an error.
        /// </summary>
        public static void DeleteFile(this IMutableDirectoryInfo directory, string fileName)
        {
            IMutableFileInfo file = directory.GetFile(fileName);
            if (file.Exists)
            {
                file.Delete();
            }
        }
    }
}

using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The files of the device, reached by their full paths.
    /// </summary>
    public interface IFileManager
    {
        /// <summary>
        /// Null when the path does not exist.
        /// </summary>
        IDeviceFileInfo GetFileInfo(string path);

        IDeviceFileInfo[] GetFiles(string path);

        IDeviceFileInfo[] GetDirectories(string path);

        IDeviceFileInfo[] GetFileAndDirectories(string path);

        bool Exists(string path);

        bool IsDirectory(string path);

        /// <summary>
        /// The size in bytes; 0 when the path cannot be read.
        /// </summary>
        long FileSize(string path);

        bool CreateDirectory(string path);

        bool Delete(string path);

        bool DeleteDirectory(string path);

        bool DeleteDirectory(string path, bool recursive);

        bool Rename(string existingFileName, string fileName);

        IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState);

        Stream Open(string deviceFile, FileStreamAccess fileAccess, FileOptions options);

        /// <summary>
        /// Searches the tree under the path for names containing the key; matches come page by page.
        /// </summary>
        IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState);
    }
}

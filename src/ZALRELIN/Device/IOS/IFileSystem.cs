using System;
using System.IO;

namespace ZALRELIN.Device.IOS {
  /// <summary>
  /// IFileSystem
  /// </summary>
  public interface IFileSystem : IDisposable {
    /// <summary>
    /// Get device file info
    /// </summary>
    /// <param name="info"></param>
    /// <param name="filePath"></param>
    /// <returns></returns>
    bool GetFileInfo(out DevFileInfo info, string filePath);
    /// <summary>
    /// Open a file for read or write
    /// </summary>
    /// <param name="filePath">File full path</param>
    /// <param name="type">Operation type(Readed or write) </param>
    /// <returns>File stream for readed or wrire</returns>
    Stream Open(string filePath, OpenMode type);
    /// <summary>
    /// Open a file for read or write
    /// </summary>
    /// <param name="path"></param>
    /// <param name="openMode"></param>
    /// <param name="offset"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    Stream Open(string path, OpenMode openMode, long offset, long length);
    /// <summary>
    /// Create file for writing device.
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    Stream Create(string filePath);

    /// <summary>
    /// Get files in device directory.
    /// </summary>
    /// <param name="directory"></param>
    /// <returns></returns>
    string[] GetFiles(string directory);

    /// <summary>
    /// Get subdirectories in directory.
    /// </summary>
    /// <param name="directory"></param>
    /// <returns></returns>
    string[] GetDirectories(string directory);

    /// <summary>
    /// Get files in specified directory by file type.
    /// </summary>
    /// <param name="directory"></param>
    /// <param name="fileType"></param>
    /// <returns></returns>
    string[] GetFiles(string directory, FileType fileType);

    /// <summary>
    /// Create directory of device file system. can't recursive create.
    /// </summary>
    /// <param name="directory"></param>
    /// <returns></returns>
    bool CreateDirectory(string directory);

    /// <summary>
    /// Delete directory
    /// </summary>
    /// <param name="directory"></param>
    /// <returns></returns>
    bool DeleteDirectory(string directory);

    /// <summary>
    /// Directory exists or not
    /// </summary>
    /// <param name="directory"></param>
    /// <returns></returns>
    bool DirectoryExists(string directory);

    /// <summary>
    /// Delete file
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    bool DeleteFile(string filePath);

    /// <summary>
    /// File exists or not
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    bool FileExists(string filePath);

    /// <summary>
    /// Rename file or directory
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    bool Rename(string filePath, string name);
  }
}

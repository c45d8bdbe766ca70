using System;
using System.IO;
using System.Threading;

namespace ZALRELIN
{
    /// <summary>
    /// Deleting local files without throwing: a file that can't be deleted stays and the result
    /// says so.
    /// </summary>
    public static class FileUtils
    {
        private const int RetryDelayMilliseconds = 200;

        /// <summary>Deletes the file if it exists; true when it is gone afterwards.</summary>
        public static bool SafeDeleteFile(string fileName)
        {
            return SafeDeleteFile(fileName, 0, DeleteFileOption.Normal);
        }

        /// <summary>
        /// Deletes the file, trying again up to <paramref name="retryCount"/> times (a little apart)
        /// while another handle still holds it; true when it is gone afterwards.
        /// </summary>
        public static bool SafeDeleteFile(string fileName, int retryCount)
        {
            return SafeDeleteFile(fileName, retryCount, DeleteFileOption.Normal);
        }

        /// <summary>Deletes the file; ForceDelete clears a read-only attribute first.</summary>
        public static bool SafeDeleteFile(string fileName, DeleteFileOption option)
        {
            return SafeDeleteFile(fileName, 0, option);
        }

        private static bool SafeDeleteFile(string fileName, int retryCount, DeleteFileOption option)
        {
            if (string.IsNullOrEmpty(fileName))
                return true;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    if (!File.Exists(fileName))
                        return true;
                    if (option == DeleteFileOption.ForceDelete)
                    {
                        FileAttributes attrs = File.GetAttributes(fileName);
                        if ((attrs & FileAttributes.ReadOnly) != 0)
                            File.SetAttributes(fileName, attrs & ~FileAttributes.ReadOnly);
                    }
                    File.Delete(fileName);
                    return !File.Exists(fileName);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    if (attempt >= retryCount)
                        return false;
                    Thread.Sleep(RetryDelayMilliseconds);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException)
                {
                    return false;
                }
            }
        }
    }
}

using System;
using System.IO;

namespace ZALRELIN.Device
{
    public static class IFileProviderHelper
    {
        /// <summary>
        /// The extension of the provider's file name, without the dot; empty when it has none.
        /// </summary>
        public static string GetFileExtension(this IFileProvider provider)
        {
            string fileName = provider.GetFileName();
            if (String.IsNullOrEmpty(fileName))
            {
                return String.Empty;
            }
            int dot = fileName.LastIndexOf('.');
            return dot < 0 ? String.Empty : fileName.Substring(dot + 1);
        }

        /// <summary>
        /// The full path of the provider's file when it is a file of a file system, otherwise its
        /// name.
        /// </summary>
        public static string GetFullFileName(this IFileProvider provider)
        {
            IFileSystemInfo info = provider as IFileSystemInfo;
            return info != null ? info.FullName : provider.GetFileName();
        }

        /// <summary>
        /// Copies the content into the destination file, then gives it the source's times when the
        /// source is a file. An existing destination is replaced only with overwrite; a copy onto
        /// the source's own path leaves the file as it is.
        /// </summary>
        public static void CopyTo(this IFileProvider source, IMutableFileInfo destination, bool overwrite)
        {
            if (!overwrite && destination.Exists)
            {
                throw new IOException("The file '" + destination.FullName + "' already exists.");
            }
            if (source.GetFullFileName() == destination.FullName)
            {
                return;
            }

            IMutableDirectoryInfo parent = destination.Parent;
            if (parent != null && !parent.Exists)
            {
                parent.Create();
            }

            using (Stream input = source.OpenRead(FileOptions.SequentialScan))
            using (Stream output = destination.Create(FileOptions.SequentialScan))
            {
                input.CopyTo(output);
            }

            IFileSystemInfoTime times = source as IFileSystemInfoTime;
            if (times != null)
            {
                destination.CreationTime = times.CreationTime;
                destination.LastWriteTime = times.LastWriteTime;
                destination.LastAccessTime = times.LastAccessTime;
            }

            destination.Refresh();
        }
    }
}

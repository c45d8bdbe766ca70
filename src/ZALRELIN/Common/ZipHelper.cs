using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Extracts zip archives (encrypted ones with their password) into a folder, keeping the
    /// paths of the entries below it.
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// Extracts every entry of the archive under <paramref name="destFolder"/>. False when the
        /// archive cannot be read, the password is wrong or an entry does not extract (what was
        /// extracted stays).
        /// </summary>
        public static bool UnZipFile(string zipFile, string destFolder, string password)
        {
            try
            {
                using (ZipFile zip = Open(zipFile, password))
                {
                    foreach (ZipEntry entry in zip)
                    {
                        Extract(zip, entry, destFolder);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UnZipFile " + zipFile + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Extracts the named entries (paths inside the archive, '/' separated) under
        /// <paramref name="destFolder"/>; names the archive lacks are skipped. Errors are thrown.
        /// </summary>
        public static void UnZipFiles(string zipFile, string[] entryNames, string destFolder, string password)
        {
            HashSet<string> wanted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in entryNames)
            {
                wanted.Add(name.Replace('\\', '/').TrimStart('/'));
            }
            using (ZipFile zip = Open(zipFile, password))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (wanted.Contains(entry.Name.Replace('\\', '/').TrimStart('/')))
                    {
                        Extract(zip, entry, destFolder);
                    }
                }
            }
        }

        private static ZipFile Open(string zipFile, string password)
        {
            ZipFile zip = new ZipFile(zipFile);
            if (!string.IsNullOrEmpty(password))
            {
                zip.Password = password;
            }
            return zip;
        }

        private static void Extract(ZipFile zip, ZipEntry entry, string destFolder)
        {
            string root = Path.GetFullPath(destFolder);
            string target = Path.GetFullPath(Path.Combine(root, entry.Name.Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar)));
            // An entry whose path leads out of the folder ("../") is not extracted.
            if (!target.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new IOException("Zip entry outside the destination folder: " + entry.Name);
            }
            if (entry.IsDirectory)
            {
                Directory.CreateDirectory(target);
                return;
            }
            if (!entry.IsFile)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (Stream input = zip.GetInputStream(entry))
            using (Stream output = new FileStream(target, FileMode.Create, FileAccess.Write))
            {
                input.CopyTo(output);
            }
            File.SetLastWriteTime(target, entry.DateTime);
        }
    }
}

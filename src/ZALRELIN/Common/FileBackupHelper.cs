using System;
using System.IO;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Keeps a copy of a file while it is rewritten: Backup copies it aside (file + ".bak"),
    /// Restore puts the copy back, Delete removes the copy. Disposing removes the copy too.
    /// </summary>
    public class FileBackupHelper : IDisposable
    {
        private readonly string fileName;
        private readonly string backupFileName;

        public FileBackupHelper(string fileName)
        {
            this.fileName = fileName;
            this.backupFileName = fileName + ".bak";
        }

        /// <summary>
        /// Copies the file aside; false when it does not exist or cannot be copied.
        /// </summary>
        public bool Backup()
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    return false;
                }
                File.Copy(fileName, backupFileName, true);
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Backup file failed: " + fileName, ex);
                return false;
            }
        }

        /// <summary>
        /// Puts the copy back over the file; false when there is no copy or it cannot be copied.
        /// </summary>
        public bool Restore()
        {
            try
            {
                if (!File.Exists(backupFileName))
                {
                    return false;
                }
                File.Copy(backupFileName, fileName, true);
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Restore file failed: " + fileName, ex);
                return false;
            }
        }

        /// <summary>
        /// Removes the copy.
        /// </summary>
        public void Delete()
        {
            try
            {
                if (File.Exists(backupFileName))
                {
                    File.Delete(backupFileName);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Delete backup file failed: " + backupFileName, ex);
            }
        }

        public void Dispose()
        {
            Delete();
        }
    }
}

using System;
using System.IO;

namespace ZALRELIN.Device.LocalStorage
{
    /// <summary>
    /// Keeps a copy of one file while it is being changed, so that the file can be put back when
    /// the change fails. The copy sits beside the file; disposing the guard leaves it alone, so a
    /// caller decides with <see cref="Restore"/> and <see cref="DeleteBackup"/>.
    /// </summary>
    public sealed class FileBackupGuard : IDisposable
    {
        private readonly string filePath;
        private readonly string backupPath;

        public FileBackupGuard(string filePath)
        {
            this.filePath = filePath;
            backupPath = filePath + ".bak";
        }

        public string BackupPath
        {
            get { return backupPath; }
        }

        /// <summary>
        /// Copies the file aside (replacing an older copy); false when there is no file or the copy
        /// failed.
        /// </summary>
        public bool CreateBackup()
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return false;
                }
                File.Copy(filePath, backupPath, true);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Puts the copy back over the file; false when there is no copy or it failed.</summary>
        public bool Restore()
        {
            try
            {
                if (!File.Exists(backupPath))
                {
                    return false;
                }
                File.Copy(backupPath, filePath, true);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Deletes the copy, if there is one.</summary>
        public void DeleteBackup()
        {
            try
            {
                if (File.Exists(backupPath))
                {
                    File.Delete(backupPath);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        public void Dispose()
        {
        }
    }
}

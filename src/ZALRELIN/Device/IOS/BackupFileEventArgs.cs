using System;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// One file received during a backup, as offered to a backup handler: the handler says whether
    /// it uses the file (UseFile), how it matched it (MatchType) and where the copy goes in its
    /// storage (OutFileName, relative to the storage folder). After the file is stored, FileInfo
    /// and BackupFileInfo describe the stored copy.
    /// </summary>
    internal class BackupFileEventArgs : EventArgs
    {
        private readonly string fileID;
        private readonly string fileName;
        private readonly BackupFileType fileType;

        public BackupFileEventArgs(string fileID, string fileName, BackupFileType fileType)
        {
            this.fileID = fileID;
            this.fileName = fileName;
            this.fileType = fileType;
        }

        /// <summary>
        /// The backup file id (SHA-1 of "domain-relativePath").
        /// </summary>
        public string FileID
        {
            get { return fileID; }
        }

        /// <summary>
        /// The path of the file on the device, e.g. "/var/mobile/Library/SMS/sms.db".
        /// </summary>
        public string FileName
        {
            get { return fileName; }
        }

        /// <summary>
        /// The extension of the device path, without the dot ("" when it has none).
        /// </summary>
        public string Extension
        {
            get { return System.IO.UnixPath.GetExtensionWithoutDot(fileName) ?? string.Empty; }
        }

        public BackupFileType FileType
        {
            get { return fileType; }
        }

        public bool UseFile { get; set; }

        public BackupFileMatchType MatchType { get; set; }

        public string OutFileName { get; set; }

        /// <summary>
        /// The stored file, once received (the copy in the handler's storage when OutFileName is
        /// set, otherwise the file in the backup folder).
        /// </summary>
        public IFileInfo FileInfo { get; internal set; }

        public BackupedFileInfo BackupFileInfo { get; internal set; }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Backs the device up over the mobilebackup2 service (BackupService) into the source folder
    /// (the device's backup folder, named by its UDID). The device drives the exchange with
    /// DeviceLink messages: it uploads its files, asks for the host's manifest and status files,
    /// and has the host create, move, remove and copy items under the backup root (the parent of
    /// the source folder). Every received file is written to the backup folder; subclasses decide
    /// which files are also handed on (OnCheckBackupFile) and, for an incremental backup, which
    /// records of the previous manifest are dropped so that the device sends those files again
    /// (OnCheckIncBackupFile).
    /// </summary>
    public abstract class BackupTask : AsyncTask
    {
        private const byte CodeSuccess = 0x00;
        private const byte CodeErrorLocal = 0x06;
        private const byte CodeFileData = 0x0C;
        private const int ChunkSize = 0x10000;

        private readonly AMDevice device;
        private readonly IDirectoryInfoSource source;
        private readonly IDirectoryStorage storage;
        private readonly AppleBackupOptions options;
        private readonly bool isIOS10;

        protected BackupTask(AMDevice device, IDirectoryInfoSource source, IDirectoryStorage storage,
            AppleBackupOptions options, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.source = source;
            this.storage = storage;
            this.options = options;
            this.isIOS10 = device.Info.ProductVersion.Major >= 10;
        }

        public AMDevice Device
        {
            get { return device; }
        }

        public IMutableDirectoryInfo Source
        {
            get { return source; }
        }

        public IMutableDirectoryInfo Storage
        {
            get { return storage; }
        }

        public AppleBackupOptions Options
        {
            get { return options; }
        }

        /// <summary>
        /// The path of a backup file relative to the source folder: from iOS 10 under a subfolder
        /// named by the first two characters of the file id, before that the id itself.
        /// </summary>
        public string GetBackupFilePath(string hashFileName)
        {
            if (isIOS10 && !string.IsNullOrEmpty(hashFileName) && hashFileName.Length > 20)
            {
                return Path.Combine(hashFileName.Substring(0, 2), hashFileName);
            }
            return hashFileName;
        }

        /// <summary>
        /// Whether a received file is handed on; outFileName is its name in the storage folder
        /// (none: it stays only in the backup folder).
        /// </summary>
        protected abstract bool OnCheckBackupFile(string fileName, string hashFileName, ref string outFileName);

        /// <summary>
        /// Whether a record of the previous manifest must be sent again by the device.
        /// </summary>
        protected abstract bool OnCheckIncBackupFile(string domain, string fileName, string hashFileName);

        /// <summary>
        /// Called after a file that OnCheckBackupFile accepted has been written to the backup
        /// folder (and copied to outFileName in the storage folder when one was given).
        /// </summary>
        protected virtual void OnAfterBackupFile(string fileName, string hashFileName, string outFileName, IMutableFileInfo backupFile)
        {
        }

        protected override bool OnWork(object workUserState)
        {
            if (!OnPrepare())
            {
                return false;
            }
            using (BackupService service = new BackupService(device))
            {
                if (!service.Start())
                {
                    ErrorText = "Start backup service failed";
                    return false;
                }
                if (!SendRequest(service))
                {
                    ErrorText = "Send backup request failed";
                    return false;
                }
                return RunMessageLoop(service);
            }
        }

        /// <summary>
        /// Prepares the backup folder before the request: the previous manifest is pruned for an
        /// incremental backup, or removed for a full one. False stops the task.
        /// </summary>
        protected virtual bool OnPrepare()
        {
            source.Create();
            if ((options & AppleBackupOptions.ForceFullBackup) == AppleBackupOptions.None)
            {
                PrepareIncrementalManifest();
            }
            else
            {
                DeleteBackupFile("Manifest.db");
                DeleteBackupFile("Manifest.mbdb");
            }
            return true;
        }

        /// <summary>
        /// Sends the request that starts the exchange (here the backup request).
        /// </summary>
        protected virtual bool SendRequest(BackupService service)
        {
            return service.StartBackup(options);
        }

        private void DeleteBackupFile(string name)
        {
            IMutableFileInfo file = source.GetFile(name);
            if (file.Exists)
            {
                file.Delete();
            }
        }

        /// <summary>
        /// Removes from the previous Manifest.db the records whose files are to be sent again, so
        /// that the device sends them; the other records stay and the device skips their
        /// unchanged files. Without a Manifest.db (no earlier backup, or before iOS 10) the device
        /// sends everything.
        /// </summary>
        private void PrepareIncrementalManifest()
        {
            IMutableFileInfo manifest = source.GetFile("Manifest.db");
            if (!isIOS10 || !manifest.Exists)
            {
                return;
            }
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + manifest.FullName))
                {
                    connection.Open();
                    List<string> resend = new List<string>();
                    using (SQLiteCommand command = new SQLiteCommand("SELECT fileID, domain, relativePath, flags FROM Files", connection))
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string fileId = reader.GetString(0);
                            // flags 1 is a file; folders and links stay in the manifest.
                            if (Convert.ToInt32(reader.GetValue(3)) == 1
                                && OnCheckIncBackupFile(reader.GetString(1), reader.GetString(2), fileId))
                            {
                                resend.Add(fileId);
                            }
                        }
                    }
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        using (SQLiteCommand delete = new SQLiteCommand("DELETE FROM Files WHERE fileID = @id", connection, transaction))
                        {
                            SQLiteParameter id = delete.Parameters.Add("@id", System.Data.DbType.String);
                            foreach (string fileId in resend)
                            {
                                id.Value = fileId;
                                delete.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreadable manifest is dropped: the device then sends every file.
                Loger.WriteLine("Prepare incremental backup manifest failed: ", ex);
                DeleteBackupFile("Manifest.db");
            }
        }

        /// <summary>
        /// Answers the device's DeviceLink messages until it reports the end of the backup
        /// (DLMessageProcessMessage, whose ErrorCode 0 is success) or disconnects.
        /// </summary>
        private bool RunMessageLoop(BackupService service)
        {
            string root = source.Parent.FullName;
            while (!IsCancelled)
            {
                NSPropertyList packet;
                if (!service.ReceiveBinaryPacket(out packet) || packet.ContectType != NSDataType.Array)
                {
                    ErrorText = "Receive backup message failed";
                    return false;
                }
                ArrayList message = packet.ContentArray;
                string name = message.Count > 0 ? message[0] as string : null;
                switch (name)
                {
                    case "DLMessageUploadFiles":
                        if (!ReceiveFiles(service))
                        {
                            return false;
                        }
                        service.SendBinaryPacket(service.GetStatusResponse());
                        break;
                    case "DLMessageDownloadFiles":
                        SendFiles(service, message[1] as IList);
                        break;
                    case "DLMessageGetFreeDiskSpace":
                        service.SendBinaryPacket(service.GetStatusResponse(0, null, GetFreeDiskSpace(root)));
                        break;
                    case "DLContentsOfDirectory":
                        service.SendBinaryPacket(service.GetStatusResponse(GetContentsOfDirectory(message[1] as string)));
                        break;
                    case "DLMessageCreateDirectory":
                        Directory.CreateDirectory(ToLocalPath(message[1] as string));
                        service.SendBinaryPacket(service.GetStatusResponse());
                        break;
                    case "DLMessageMoveFiles":
                    case "DLMessageMoveItems":
                        MoveItems(message[1] as IDictionary);
                        service.SendBinaryPacket(service.GetStatusResponse());
                        break;
                    case "DLMessageRemoveFiles":
                    case "DLMessageRemoveItems":
                        RemoveItems(message[1] as IList);
                        service.SendBinaryPacket(service.GetStatusResponse());
                        break;
                    case "DLMessageCopyItem":
                        CopyItem(ToLocalPath(message[1] as string), ToLocalPath(message[2] as string));
                        service.SendBinaryPacket(service.GetStatusResponse());
                        break;
                    case "DLMessageProcessMessage":
                        NSDictionary result = message.Count > 1 ? message[1] as NSDictionary : null;
                        int errorCode = result == null ? -1 : Convert.ToInt32(result.TryGetValue<object>("ErrorCode", -1));
                        if (errorCode != 0)
                        {
                            ErrorCode = errorCode;
                            ErrorText = result == null ? null : result.TryGetString("ErrorDescription");
                        }
                        return errorCode == 0;
                    case "DLMessageDisconnect":
                        return false;
                    default:
                        Loger.WriteLine("Unknown backup message: " + name, LogLevel.Error);
                        service.SendBinaryPacket(service.GetStatusResponse(-1, "Operation not supported", new NSDictionary()));
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Device paths are relative to the backup root and start with the UDID folder, which is
        /// the source folder whatever its name; other paths are taken from the backup root (the
        /// source's parent).
        /// </summary>
        private string ToLocalPath(string devicePath)
        {
            string path = (devicePath ?? string.Empty).TrimStart('/');
            string udid = device.UDID;
            if (path == udid || path.StartsWith(udid + "/", StringComparison.Ordinal))
            {
                return Path.Combine(source.FullName, path.Substring(udid.Length).TrimStart('/'));
            }
            return Path.Combine(source.Parent.FullName, path);
        }

        /// <summary>
        /// Receives the files of one DLMessageUploadFiles: for each file the device path, the
        /// backup path (UDID/[xx/]fileid), then chunks of [length][code][data] ending with a
        /// success or error code; a zero length ends the list.
        /// </summary>
        private bool ReceiveFiles(BackupService service)
        {
            while (!IsCancelled)
            {
                string deviceName;
                if (!ReceiveString(service, out deviceName))
                {
                    return false;
                }
                if (deviceName == null)
                {
                    return true;
                }
                string backupName;
                if (!ReceiveString(service, out backupName) || backupName == null)
                {
                    return false;
                }
                string localPath = ToLocalPath(backupName);
                string hashFileName = System.IO.UnixPath.GetFileName(backupName);
                string outFileName = null;
                bool useFile = OnCheckBackupFile(deviceName, hashFileName, ref outFileName);

                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                bool received = false;
                using (FileStream stream = new FileStream(localPath, FileMode.Create, FileAccess.Write))
                {
                    while (true)
                    {
                        uint length;
                        if (!service.Receive(out length) || length == 0)
                        {
                            return false;
                        }
                        byte[] chunk = ReceiveBytes(service, (int)length);
                        if (chunk == null)
                        {
                            return false;
                        }
                        if (chunk[0] == CodeFileData)
                        {
                            stream.Write(chunk, 1, chunk.Length - 1);
                        }
                        else
                        {
                            received = chunk[0] == CodeSuccess;
                            if (!received)
                            {
                                Loger.WriteLine(string.Format("Backup file {0} failed: {1}", deviceName,
                                    Encoding.UTF8.GetString(chunk, 1, chunk.Length - 1)), LogLevel.Error);
                            }
                            break;
                        }
                    }
                }
                if (!received)
                {
                    File.Delete(localPath);
                }
                else if (useFile)
                {
                    IMutableFileInfo backupFile = source.GetFile(GetBackupFilePath(hashFileName));
                    if (!string.IsNullOrEmpty(outFileName))
                    {
                        IMutableFileInfo outFile = storage.GetFile(outFileName);
                        Directory.CreateDirectory(Path.GetDirectoryName(outFile.FullName));
                        File.Copy(localPath, outFile.FullName, true);
                    }
                    OnAfterBackupFile(deviceName, hashFileName, outFileName, backupFile);
                }
            }
            return false;
        }

        /// <summary>
        /// Reads one [length][text] string; a zero length gives null (end of the list).
        /// </summary>
        private static bool ReceiveString(BackupService service, out string value)
        {
            value = null;
            uint length;
            if (!service.Receive(out length))
            {
                return false;
            }
            if (length == 0)
            {
                return true;
            }
            byte[] bytes = ReceiveBytes(service, (int)length);
            if (bytes == null)
            {
                return false;
            }
            value = Encoding.UTF8.GetString(bytes);
            return true;
        }

        private static byte[] ReceiveBytes(BackupService service, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = service.Receive(buffer, offset, count - offset);
                if (read <= 0)
                {
                    return null;
                }
                offset += read;
            }
            return buffer;
        }

        /// <summary>
        /// Sends the files the device asks for (its manifest and status files from an earlier
        /// backup); a missing file is answered with an error code and listed in the status.
        /// </summary>
        private void SendFiles(BackupService service, IList names)
        {
            NSDictionary errors = new NSDictionary();
            if (names != null)
            {
                foreach (object item in names)
                {
                    string name = item as string;
                    if (name == null)
                    {
                        continue;
                    }
                    service.SendPacket(Encoding.UTF8.GetBytes(name));
                    string localPath = ToLocalPath(name);
                    if (!File.Exists(localPath))
                    {
                        byte[] text = Encoding.UTF8.GetBytes("No such file or directory");
                        service.SendPacket(Concat(CodeErrorLocal, text, text.Length));
                        NSDictionary entry = new NSDictionary();
                        entry.Add("DLFileErrorString", "No such file or directory");
                        entry.Add("DLFileErrorCode", -6);
                        errors[name] = entry;
                        continue;
                    }
                    using (FileStream stream = File.OpenRead(localPath))
                    {
                        byte[] buffer = new byte[ChunkSize];
                        int read;
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            service.SendPacket(Concat(CodeFileData, buffer, read));
                        }
                    }
                    service.SendPacket(new byte[] { CodeSuccess });
                }
            }
            service.Send(0u);
            if (errors.Count > 0)
            {
                service.SendBinaryPacket(service.GetStatusResponse(-13, "Multi status", errors));
            }
            else
            {
                service.SendBinaryPacket(service.GetStatusResponse());
            }
        }

        private static byte[] Concat(byte code, byte[] data, int count)
        {
            byte[] chunk = new byte[count + 1];
            chunk[0] = code;
            Buffer.BlockCopy(data, 0, chunk, 1, count);
            return chunk;
        }

        private static long GetFreeDiskSpace(string root)
        {
            try
            {
                return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(root))).AvailableFreeSpace;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Get free disk space failed: ", ex);
                return 0;
            }
        }

        private NSDictionary GetContentsOfDirectory(string devicePath)
        {
            NSDictionary contents = new NSDictionary();
            DirectoryInfo directory = new DirectoryInfo(ToLocalPath(devicePath));
            if (directory.Exists)
            {
                foreach (FileSystemInfo item in directory.GetFileSystemInfos())
                {
                    NSDictionary entry = new NSDictionary();
                    FileInfo file = item as FileInfo;
                    entry.Add("DLFileType", file != null ? "DLFileTypeRegular" : "DLFileTypeDirectory");
                    entry.Add("DLFileSize", file != null ? file.Length : 0L);
                    entry.Add("DLFileModificationDate", item.LastWriteTime);
                    contents[item.Name] = entry;
                }
            }
            return contents;
        }

        private void MoveItems(IDictionary moves)
        {
            if (moves == null)
            {
                return;
            }
            foreach (DictionaryEntry move in moves)
            {
                string from = ToLocalPath(move.Key as string);
                string to = ToLocalPath(move.Value as string);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                if (File.Exists(from))
                {
                    if (File.Exists(to))
                    {
                        File.Delete(to);
                    }
                    File.Move(from, to);
                }
                else if (Directory.Exists(from))
                {
                    if (Directory.Exists(to))
                    {
                        Directory.Delete(to, true);
                    }
                    Directory.Move(from, to);
                }
            }
        }

        private void RemoveItems(IList names)
        {
            if (names == null)
            {
                return;
            }
            foreach (object item in names)
            {
                string path = ToLocalPath(item as string);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                else if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
        }

        private static void CopyItem(string from, string to)
        {
            if (File.Exists(from))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(from, to, true);
            }
            else if (Directory.Exists(from))
            {
                foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                {
                    CopyItem(file, Path.Combine(to, file.Substring(from.Length).TrimStart(Path.DirectorySeparatorChar)));
                }
            }
        }
    }
}

/*
 * Downloads files from a device through the file relay service and writes the wanted ones under a
 * local folder. SendRequestSource asks for one named source and waits for an Acknowledged status.
 * LoadTask then reads the rest of the service stream as a gzip-compressed cpio archive in the
 * portable ASCII format, one header at a time. Entries under the requested include folders are
 * written to disk, SMS attachments get hashed names, and attachment and part paths are collected
 * for the caller. Every other payload is read and discarded so the stream stays aligned on the
 * next header. Progress is counted per file when a file count is given, and otherwise from total
 * bytes consumed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class FileRelayService : Service
    {
        /// <summary>
        /// Device library roots: LoadTask's constructor uses the /var form for OS major version 5
        /// and later and the /private/var form before that.
        /// </summary>
        public const string VarMobileLibraryPath = "/var/mobile/Library/";
        public const string PrivateVarMobileLibraryPath = "/private/var/mobile/Library/";
        public const string UserDatabases = "UserDatabases";
        public const string AddressBookFolder = "AddressBook";
        public const string AccountsFolder = "Accounts";
        public const string CalendarFolder = "Calendar";

        public const string SMSFolder = "SMS";
        public const string SMSAttachmentsFolder = "SMS/Attachments";
        public const string SMSPartsFolder = "SMS/Parts";
        public const string SystemConfiguration = "SystemConfiguration";
        /// <summary>
        /// Name of the cpio entry that marks the end of the archive.
        /// </summary>
        private const string TRAILER = "TRAILER!!!";

        public FileRelayService(AMDevice device)
            : base(device, "com.apple.mobile.file_relay")
        {
        }

        public static readonly string[] AddressBookFolders = new string[] { AddressBookFolder, AccountsFolder, "Preferences" };
        
        /// <summary>
        /// Sends {"Sources": [sourceName]} and returns true only if a reply arrives whose Status is
        /// exactly "Acknowledged". A failed send, a failed receive or a missing Status all give
        /// false. LoadTask reads the archive from the same service stream afterwards.
        /// </summary>
        protected bool SendRequestSource(string sourceName)
        {
            bool result = false;
            NSDictionary plist = new NSDictionary();
            NSArray sources = new NSArray();
            sources.Add(sourceName);
            plist.Add("Sources", sources);

            if (SendPacket(plist))
            {
                NSDictionary recv;
                if (ReceivePacket(out recv))
                {
                    string status = recv.TryGetValue("Status", string.Empty);
                    result = string.Equals(status, "Acknowledged");
                }

            }
            return result;
        }

        /// <summary>
        /// File-type codes from the upper nibble of a POSIX mode, parsed from the octal mode field
        /// of each cpio header. Mask covers that nibble, 0xF000.
        /// </summary>
        [Flags]
        enum PosixFileMode : int
        {
            None = 0,
            Mask = 0xF000,
            Pipe = 0x1000,    // FIFO 
            Character = 0x2000, // Character special 
            Dir = 0x4000,     // Directory 
            Regular = 0x8000,  // Regular file 
            Link = 0xA000,  // Symbolic link 
            /// <summary>
            /// 套接字 
            /// </summary>
            Socket = 0xC000,  // Socket 
        }

        /// <summary>
        /// Reads one requested source into destPath. A positive fileCount is the expected number of
        /// files and switches on step-based progress. A count of zero or less makes progress come
        /// from bytes read, through RoundProgressPercentage.
        /// </summary>
        public class LoadTask : AsyncTask
        {
            /// <summary>
            /// RAISE_SEED divides the mebibyte count in RoundProgressPercentage.
            /// ProgressedMinFileSize is 10 MiB, the size above which a single file reports progress
            /// while it is being copied.
            /// </summary>
            const int RAISE_SEED = 30;
            const int ProgressedMinFileSize = 1024 * 1024 * 10;
            public LoadTask(FileRelayService service, string sourceName, string[] includeFolders, int fileCount, string destPath,
                SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.service = service;
                this.sourceName = sourceName;
                this.destPath = destPath;
                this.fileCount = fileCount;
                this.attachmentfiles = new List<string>();
                int k = 0;
                this.includeFolders = new string[includeFolders.Length];
                string rootPath;
                // Include folders become absolute device paths under the root for this OS version;
                // for example, SMS is joined to /var/mobile/Library/ on version 5 or later.
                if (service.Device.OSVersion.Major >= 5)
                {
                    rootPath = FileRelayService.VarMobileLibraryPath;
                }
                else
                {
                    rootPath = FileRelayService.PrivateVarMobileLibraryPath;
                }
                foreach (string includeFolder in includeFolders)
                {
                    this.includeFolders[k] = IOSUtils.PathCombile(rootPath, includeFolder);
                    k++;
                }
                // The attachment and part folders are computed whether or not they are among the
                // include folders. Their special handling below applies to any included file that
                // lies under them.
                this.attachmentsFolder = IOSUtils.PathCombile(rootPath, FileRelayService.SMSAttachmentsFolder);
                this.partsFolder = IOSUtils.PathCombile(rootPath, FileRelayService.SMSPartsFolder);
            }

            /// <summary>
            /// StepCount reserves one step for the acknowledged request plus one per expected file.
            /// The GZipStream is told to leave the service stream open, so the outer using is what
            /// disposes it once reading ends.
            /// </summary>
            protected override bool OnWork(object workUserState)
            {
                if (fileCount > 0)
                {
                    StepCount = fileCount + 1;
                }
                if (service.SendRequestSource(sourceName))
                {
                    if (fileCount > 0)
                    {
                        IncStep();
                    }
                    using (ServiceStream stream = service.Stream)
                    {
                        using (GZipStream decompressed = new GZipStream(stream, CompressionMode.Decompress, true))
                        {
                            return ReadFiles(decompressed);
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Returns the first include folder that is a case-insensitive prefix of filePath. If
            /// none matches, it returns false and an empty string.
            /// </summary>
            bool CheckIsIncludeDir(string filePath, out string includeDir)
            {
                foreach (string includeFolder in this.includeFolders)
                {
                    if (filePath.StartsWith(includeFolder, StringComparison.InvariantCultureIgnoreCase))
                    {
                        includeDir = includeFolder;
                        return true;
                    }
                }
                includeDir = string.Empty;
                return false;
            }


            /// <summary>
            /// Walks the archive one entry at a time: a 76-byte header, a name of count bytes, then
            /// payload bytes of file data. Each included or excluded regular file must have its
            /// payload consumed, either into a file or through ReadFile with no destination, or the
            /// next header would be taken from file data. The result comes from the last ReadFile
            /// call for an included entry with a payload, so it stays false when no such entry was
            /// seen.
            /// </summary>
            bool ReadFiles(Stream stream)
            {
                bool result = false;

                int count;
                long payload;
                byte[] buffer = new byte[64 * 1024];
                int read;
                int hasReadCount = 0;
                // Header fields are fixed-width octal text: mode at offset 18, modification time
                // at 48, name size at 59 and file size at 65. The loop ends on a short header, a
                // wrong magic value or cancellation.
                while (!IsCancelled && (read = ReadFully(stream, buffer, 76)) >= 76)
                {

                    this.allreaded += read;
                    string headerBuffer = Encoding.UTF8.GetString(buffer, 0, 76);
                    string magic = headerBuffer.Substring(0, 6);
                    if (magic != "070707")
                        break;

                    count = Convert.ToInt32(headerBuffer.Substring(59, 6), 8);

                    PosixFileMode mode = (PosixFileMode)Convert.ToInt32(headerBuffer.Substring(18, 6), 8);
                    
                    // Entries with a zero name size are skipped without reading any payload.
                    if (count > 0)
                    {
                        payload = Convert.ToInt64(headerBuffer.Substring(65, 11), 8);
                        if (ReadFully(stream, buffer, count) != count)
                            break;
                        this.allreaded += count;
                        // Drops the first byte as well as the trailing NUL, so a 20-byte name
                        // field yields the 18 characters starting at index 1.
                        string fileName = Encoding.UTF8.GetString(buffer, 1, count - 2); // 去掉字符串后面的'\0'
                        if (string.Equals(fileName, TRAILER, StringComparison.InvariantCulture))
                        {
                            break;
                        }
                        Loger.WriteLine(fileName, LogLevel.Verbose);
                        if ((mode & PosixFileMode.Regular) == PosixFileMode.Regular)
                        {
                            // The header's modification time, in seconds since 1970, becomes the
                            // local file's creation time. It is also used below to recognise a
                            // file that is already on disk.
                            long timeFrom1970 = Convert.ToInt64(headerBuffer.Substring(48, 11), 8);
                            DateTime time = IOSUtils.DateTimeFrom1970(timeFrom1970);
                            string includeDir;

                            if (CheckIsIncludeDir(fileName, out includeDir))
                            {
                                string filePath = PathUtils.ReplacePathInvalidChars(fileName, ' ');
                                string baseFileName = Path.GetFileName(filePath);
                                if (!string.IsNullOrEmpty(baseFileName))
                                {
                                    string subfilePath;
                                    string includeFolderName = Path.GetFileName(includeDir);
                                    // If destPath does not already end with the include folder's
                                    // name, that name is kept in the relative path; otherwise it
                                    // is dropped. Take include folder /var/mobile/Library/SMS and
                                    // entry /var/mobile/Library/SMS/sms.db. With destPath C:\out,
                                    // the relative path is SMS\sms.db and the target is
                                    // C:\out\SMS\sms.db. With destPath C:\out\SMS, the relative
                                    // path is sms.db and the target is the same file.
                                    if (!destPath.EndsWith(includeFolderName))
                                    {
                                        subfilePath = filePath.Substring(includeDir.Length - includeFolderName.Length).
                                            TrimStart('/').
                                            Replace('/', Path.DirectorySeparatorChar);
                                    }
                                    else
                                    {
                                        subfilePath = filePath.Substring(includeDir.Length, filePath.Length - includeDir.Length)
                                            .TrimStart('/').
                                            Replace('/', Path.DirectorySeparatorChar);
                                    }
                                    string destFullName = Path.Combine(destPath, subfilePath);
                                    // An attachment keeps its folder but is saved under the string
                                    // GetSHA1String returns for the full device name, plus the
                                    // original extension. The original device name is recorded in
                                    // AttachmentFiles.
                                    if (filePath.StartsWith(attachmentsFolder, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        this.attachmentfiles.Add(fileName);
                                        string extension = Path.GetExtension(baseFileName);
                                        //修改文件名
                                        if (subfilePath.Length > 248)
                                        {
                                            // The relative path is cut to 248 characters before
                                            // its directory part is taken.
                                            subfilePath = subfilePath.Substring(0, 248);
                                        }
                                        string path = Path.GetDirectoryName(subfilePath).TrimStart(Path.DirectorySeparatorChar);
                                        baseFileName = Path.ChangeExtension(IOSUtils.GetSHA1String(fileName), extension);
                                        destFullName = PathUtils.Combine(destPath, path, baseFileName);
                                    }
                                    else if (filePath.StartsWith(partsFolder, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // Parts keep their normal local path and are only recorded
                                        // in AttachmentFiles.
                                        attachmentfiles.Add(fileName);
                                    }
                                    // Zero-length entries create no file, but they are still
                                    // counted as read below.
                                    if (payload > 0)
                                    {
                                        FileInfo fi;
                                        try
                                        {
                                            // If FileInfo rejects the path, the file goes directly
                                            // under destPath, named by GetSHA1String of destPath
                                            // itself.
                                            fi = new FileInfo(destFullName);
                                        }
                                        catch (Exception)
                                        {
                                            //file name contains invalid path chars
                                            subfilePath = IOSUtils.GetSHA1String(destPath);
                                            destFullName = Path.Combine(destPath, subfilePath);
                                            fi = new FileInfo(destFullName);
                                        }
                                        // A resolved path outside destPath is not written. Its
                                        // payload is read and discarded so the archive stays
                                        // aligned.
                                        if (!IsUnderDestPath(fi.FullName))
                                        {
                                            result = ReadFile(stream, null, payload, buffer);
                                            goto ReadNextFile;
                                        }
                                        // A local file whose length and creation time match the
                                        // header is what an earlier successful write leaves
                                        // behind. Its payload is discarded, and only its access
                                        // time is updated.
                                        if (fi.Exists)
                                        {
                                            if (fi.Length == payload && fi.CreationTime == time)
                                            {
                                                result = ReadFile(stream, null, payload, buffer);
                                                fi.LastAccessTime = DateTime.Now;
                                                goto ReadNextFile;
                                            }
                                        }
                                        if (!fi.Directory.Exists)
                                        {
                                            fi.Directory.Create();
                                        }
                                        // File.Create truncates any existing file at that path. A
                                        // failed or cancelled copy returns false immediately, and
                                        // the partly written file remains.
                                        using (FileStream fs = File.Create(destFullName))
                                        {
                                            result = ReadFile(stream, fs, payload, buffer);
                                        }
                                        if (result)
                                        {
                                            try
                                            {
                                                // A failure to set the creation time does not stop
                                                // the download, and a MinValue time is never
                                                // applied.
                                                if (time != DateTime.MinValue)
                                                {
                                                    fi.CreationTime = time;
                                                }
                                            }
                                            catch { }
                                        }
                                        else
                                        {
                                            return false;
                                        }


                                    // Every included entry with a payload reaches here. When step
                                    // progress is on and more files arrive than fileCount
                                    // expected, IncStepCount is called once the step index reaches
                                    // the step count.
                                    ReadNextFile:
                                        hasReadCount++;
                                        if (StepCount > 0)
                                        {
                                            IncStep();
                                            if (StepIndex >= StepCount)
                                            {
                                                IncStepCount();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    bool f = ReadFile(stream, null, payload, buffer);
                                }
                            }
                            else
                            {
                                // With a known file count, the first entry outside the include
                                // folders that comes after at least one included file ends the
                                // read. The rest of the archive is left unread.
                                if (hasReadCount > 0 && fileCount > 0)
                                {
                                    break;
                                }
                                //如果该文件不需要
                                bool f = ReadFile(stream, null, payload, buffer);
                            }

                            // The payload size is added here, and ReadFile adds its running count
                            // on top when it reports, so byte progress covers headers, names and
                            // payloads.
                            allreaded += payload;


                        }

                        continue;
                    }
                    continue;



                }
                return result;
            }

            /// <summary>
            /// Calls Read repeatedly until count bytes are in the buffer or the stream ends,
            /// because a single Read on a GZipStream may return fewer bytes than asked. Callers
            /// compare the result with count to detect a truncated archive.
            /// </summary>
            private static int ReadFully(Stream stream, byte[] buffer, int count)
            {
                int total = 0;
                int read;
                while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
                {
                    total += read;
                }
                return total;
            }

            /// <summary>
            /// Resolves destPath, or the current directory when destPath is empty, and appends a
            /// trailing separator. It then checks, ignoring case, that fullName starts with that
            /// root. With destPath C:\out, C:\out\SMS\a.db passes and C:\outside\a.db does not.
            /// </summary>
            private bool IsUnderDestPath(string fullName)
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(destPath) ? "." : destPath);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                return fullName.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Copies exactly fileSize bytes from sourceStream, capping each read at the remaining
            /// amount so nothing past the entry is consumed. A null destStream discards the data.
            /// It returns true only if every byte arrived before the stream ended or the task was
            /// cancelled. Files over 10 MiB report progress each time the whole percentage rises,
            /// and every call ends with one final report.
            /// </summary>
            bool ReadFile(Stream sourceStream, Stream destStream, long fileSize, byte[] buffer)
            {
                long raedTotalCount = 0;
                int read;
                int perogess = 0;
                while (!IsCancelled && (read = sourceStream.Read(buffer, 0, (int)Math.Min(buffer.Length, fileSize - raedTotalCount))) > 0)
                {
                    raedTotalCount += read;
                    if (destStream != null)
                    {
                        destStream.Write(buffer, 0, read);
                        if (fileSize > ProgressedMinFileSize)
                        {
                            // For example, a 20 MiB file after 5 MiB gives 25.
                            int percent = (int)((raedTotalCount * 100L) / fileSize);
                            if (percent > perogess)
                            {
                                perogess = percent;
                                if (fileCount > 0)
                                {
                                    ReportStepProgress(percent);
                                }
                                else
                                {
                                    DoProgressChanged(this.allreaded + raedTotalCount);
                                }
                            }
                        }
                    }
                }
                if (fileCount > 0)
                {
                    ReportStepProgress(100);
                }
                else
                {
                    DoProgressChanged(this.allreaded + raedTotalCount);
                }
                return raedTotalCount == fileSize;
            }

            protected void DoProgressChanged(long hasTotalReadLength)
            {
                // Progress is derived from bytes consumed across the whole archive, because no
                // total size is known.
                int p = RoundProgressPercentage(hasTotalReadLength, RAISE_SEED);
                OnProgress(p);
            }

            /// <summary>
            /// 使用y=x^(0.5)作为函数原型计算返回百分比数
            /// </summary>
            /// <param name="hasTotalReadLength">已经处理的文件大小</param>
            /// <param name="raiseSeed">系数，计算比例值</param>
            /// <returns>百分比</returns>
            public static int RoundProgressPercentage(long hasTotalReadLength, int raiseSeed)
            {
                if (hasTotalReadLength == 0)
                {
                    return 0;
                }
                // Works on whole mebibytes n and on x = floor(sqrt(n / raiseSeed)). The main term
                // 1 - 1/2^(x+1) approaches 1 as x grows, and a small correction adjusts it within
                // each band. With raiseSeed 30 and 30 MiB read: n = 30, x = 1, and 0.75 - 60/120/8
                // = 0.6875, returned as 68. Any non-zero total under 1 MiB gives n = 0 and x = 0,
                // which returns 37.
                long n = hasTotalReadLength / (1024L * 1024L);
                int x = (int)Math.Sqrt((double)n / raiseSeed);
                return (int)((1 - 1 / Math.Pow(2, x + 1) + (n - 30 * (Math.Pow(2, x + 1) - 1)) / (30 * Math.Pow(2, x + 1)) / Math.Pow(2, x + 2)) * 100);
            }

            /// <summary>
            /// Device paths of the attachment and part files seen so far; the list grows as the
            /// archive is read.
            /// </summary>
            public IList<String> AttachmentFiles { get { return attachmentfiles; } }

            private FileRelayService service;
            private string sourceName;
            private string destPath;
            private string[] includeFolders;
            private int fileCount;
            /// <summary>
            /// Archive bytes consumed so far, counting headers, names and payloads; used for
            /// byte-based progress.
            /// </summary>
            private long allreaded;
            private string attachmentsFolder;
            private string partsFolder;
            private List<string> attachmentfiles;
        }


        /// <summary>
        /// Creates and starts a LoadTask. GetRequestSourceTask returns one without starting it.
        /// </summary>
        public FileRelayService.LoadTask RequestSource(string sourceName, string[] includeFolder, int fileCount, string destPath,
            SyncCompletedHandler completed, object userState)
        {
            FileRelayService.LoadTask reqTask = GetRequestSourceTask(sourceName, includeFolder, fileCount, destPath, completed, userState);
            reqTask.Start();
            return reqTask;
        }

        public FileRelayService.LoadTask GetRequestSourceTask(string sourceName, string[] includeFolders, int fileCount, string destPath,
            SyncCompletedHandler completed, object userState)
        {
            return new LoadTask(this, sourceName, includeFolders, fileCount, destPath, completed, userState);
        }

        public FileRelayService.LoadTask GetRequestSourceTask(string sourceName, string includeFolder, int fileCount, string destPath,
            SyncCompletedHandler completed, object userState)
        {
            // Single-folder form of the overload above.
            return new LoadTask(this, sourceName, new string[] { includeFolder }, fileCount, destPath, completed, userState);
        }
    }
}

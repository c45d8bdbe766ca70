/*
 * Holds one file or folder entry of a backup database: domain, path, key, data hash, mode, owner
 * ids, timestamps, length, protection class and extra named properties. CreateFile and CreateDir
 * fill an entry with fixed owner ids, mode and protection class, and derive the key from domain
 * and path when none is given. The UpdateFileInfo overloads refresh length and timestamps from a
 * file source, recomputing the SHA-1 data hash only when the record already carries one.
 */
using System;
using System.Text;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class MBFileRecord
    {
        public int Recordlen;
        public string key;
        public string Domain;
        public string Path;
        public string LinkTarget;
        public string DataHash;
        public string alwaysNull;
        public ushort Mode;
        public MbdbFileType FileType;
        public int alwaysZero;
        public uint inode;
        public uint UserId;
        public uint GroupId;
        /// <summary>
        /// Every update and factory method here sets all three timestamps to the same value.
        /// </summary>
        public DateTime TimeModify;
        public DateTime TimeAccess;
        public DateTime TimeCreated;
        public long FileLength;
        public MbdbProtectionClass ProtectionClass;
        public byte PropertyCount;

        public Property[] Properties;

        public MBFileRecord()
        {
        }

        public void UpdateFileInfo(IFileInfo fileInfo)
        {
            FileLength = fileInfo.Length;
            TimeCreated = fileInfo.LastWriteTime;
            TimeAccess = fileInfo.LastWriteTime;
            TimeModify = fileInfo.LastWriteTime;
            // The hash is refreshed only when the record already has one, so a record without a
            // hash stays without one. For example, a record whose DataHash is null still has null
            // after this call.
            if (!String.IsNullOrEmpty(DataHash))
            {
                DataHash = IStreamSourceHelper.ComputeSHA1(fileInfo.Source, true);
            }
        }

        /// <summary>
        /// Refreshes length and times from the file; with needHash the hash is computed again
        /// whether or not the record had one.
        /// </summary>
        public void UpdateFileInfo(IFileInfo fileInfo, bool needHash)
        {
            UpdateFileInfo(fileInfo);
            if (needHash && String.IsNullOrEmpty(DataHash))
            {
                DataHash = IStreamSourceHelper.ComputeSHA1(fileInfo.Source, true);
            }
        }

        public void UpdateFileInfo(IFileStreamSource source)
        {
            FileLength = source.Length;
            TimeCreated = source.LastWriteTime;
            TimeAccess = source.LastWriteTime;
            TimeModify = source.LastWriteTime;
            if (!String.IsNullOrEmpty(DataHash))
            {
                DataHash = IStreamSourceHelper.ComputeSHA1(source, true);
            }
        }

        public static MBFileRecord CreateFile(IFileInfo fileInfo, string key, string domain,
            string path, bool needDataHash)
        {
            var record = new MBFileRecord();
            // UpdateFileInfo runs on a fresh record whose DataHash is null, so it fills in length
            // and times but hashes nothing. The hash is computed once below, and only when
            // needDataHash is true.
            record.UpdateFileInfo(fileInfo);
            if (String.IsNullOrEmpty(key))
            {
                // Here the key comes from MbdbFileParser.ComputeKey, while CreateDir computes its
                // key inline as the SHA-1 of domain + "-" + path.
                key = MbdbFileParser.ComputeKey(domain, path);
            }
            record.key = key;
            record.UserId = 501;
            record.GroupId = 501;
            record.FileType = MbdbFileType.File;
            record.Domain = domain;
            record.Path = path;
            record.Mode = 0x81A4;
            record.ProtectionClass = MbdbProtectionClass.AccessAfterFirstUserAuth;
            if (needDataHash)
            {
                record.DataHash = IStreamSourceHelper.ComputeSHA1(fileInfo.Source, true);
            }
            return record;
        }

        public static MBFileRecord CreateDir(IDirectoryInfo dirInfo, string key, string domain,
            string path)
        {
            var record = new MBFileRecord();
            record.FileLength = 0;
            // A null dirInfo is allowed and stamps all three times with the current local time.
            if (dirInfo != null)
            {
                record.TimeModify = dirInfo.LastWriteTime;
                record.TimeAccess = dirInfo.LastWriteTime;
                record.TimeCreated = dirInfo.LastWriteTime;
            }
            else
            {
                var now = DateTime.Now;
                record.TimeModify = now;
                record.TimeAccess = now;
                record.TimeCreated = now;
            }
            if (String.IsNullOrEmpty(key))
            {
                key = HashHelper.ComputeSHA1(domain + "-" + path, Encoding.UTF8, false);
            }
            record.key = key;
            record.UserId = 501;
            record.GroupId = 501;
            record.FileType = MbdbFileType.Folder;
            record.Domain = domain;
            record.Path = path;
            record.Mode = 0x41ed;
            record.ProtectionClass = MbdbProtectionClass.Normal;
            return record;
        }

        /// <summary>
        /// A pair of a name and a raw byte value. PropertyCount is a separate field, and no code
        /// here keeps it in step with Properties.
        /// </summary>
        public struct Property
        {
            public string Name;
            public byte[] Value;
        }
    }
}

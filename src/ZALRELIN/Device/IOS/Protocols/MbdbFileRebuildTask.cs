using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Writes a backup's manifest from built file records: Manifest.db (iOS 10 and later: table
    /// Files, one row per record with its MBFile keyed archive) or Manifest.mbdb (before iOS 10:
    /// the "mbdb" 5.0 binary list of records), chosen by the manifest file's name.
    /// </summary>
    internal static class MbdbFileRebuildTask
    {
        private const string CreateFilesSql = "CREATE TABLE IF NOT EXISTS Files (fileID TEXT PRIMARY KEY, domain TEXT, relativePath TEXT, flags INTEGER, file BLOB)";
        private const string CreatePropertiesSql = "CREATE TABLE IF NOT EXISTS Properties (key TEXT PRIMARY KEY, value BLOB)";
        private const string InsertFileSql = "INSERT OR REPLACE INTO Files (fileID, domain, relativePath, flags, file) VALUES (@fileID, @domain, @relativePath, @flags, @file)";

        /// <summary>
        /// A task that writes <paramref name="records"/> into <paramref name="manifestFile"/>. With
        /// <paramref name="createNew"/> the manifest is written afresh; otherwise the records are
        /// added to (or replace their rows in) an existing Manifest.db. Manifest.mbdb is always
        /// written whole, from the records given.
        /// </summary>
        public static IAsyncTask GetRebuildTask(IMutableFileInfo manifestFile, ICollection<MBFileRecord> records, bool createNew)
        {
            return AsyncTask.NewTask("MbdbFileRebuild", task =>
            {
                if (string.Equals(Path.GetFileName(manifestFile.FullName), "Manifest.mbdb", StringComparison.OrdinalIgnoreCase))
                {
                    WriteMbdb(manifestFile.FullName, records);
                }
                else
                {
                    WriteManifestDB(manifestFile.FullName, records, createNew);
                }
                return true;
            }, null, null);
        }

        private static void WriteManifestDB(string path, ICollection<MBFileRecord> records, bool createNew)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (createNew && File.Exists(path))
            {
                File.Delete(path);
            }
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(CreateFilesSql, connection))
                {
                    command.ExecuteNonQuery();
                }
                using (SQLiteCommand command = new SQLiteCommand(CreatePropertiesSql, connection))
                {
                    command.ExecuteNonQuery();
                }
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand insert = new SQLiteCommand(InsertFileSql, connection, transaction))
                {
                    foreach (MBFileRecord record in records)
                    {
                        insert.Parameters.Clear();
                        insert.Parameters.AddWithValue("@fileID", record.key);
                        insert.Parameters.AddWithValue("@domain", record.Domain);
                        insert.Parameters.AddWithValue("@relativePath", record.Path ?? string.Empty);
                        insert.Parameters.AddWithValue("@flags", (int)record.FileType);
                        insert.Parameters.AddWithValue("@file", MakeFileArchive(record));
                        insert.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
        }

        private static NSDictionary Uid(int index)
        {
            NSDictionary uid = new NSDictionary();
            uid.Add("NS.size", index);
            return uid;
        }

        /// <summary>
        /// The MBFile keyed archive of a record: $objects[1] holds the attributes, with references
        /// to the relative path, the link target and the digest stored after it.
        /// </summary>
        private static byte[] MakeFileArchive(MBFileRecord record)
        {
            NSArray objects = new NSArray();
            objects.Add("$null");
            NSDictionary file = new NSDictionary();
            objects.Add(file);
            file.Add("Birth", ToUnixTime(record.TimeCreated));
            file.Add("LastModified", ToUnixTime(record.TimeModify));
            file.Add("LastStatusChange", ToUnixTime(record.TimeAccess));
            file.Add("Size", record.FileLength);
            file.Add("InodeNumber", (long)record.inode);
            file.Add("Mode", (int)record.Mode);
            file.Add("UserID", (int)record.UserId);
            file.Add("GroupID", (int)record.GroupId);
            file.Add("ProtectionClass", (int)record.ProtectionClass);
            file.Add("Flags", 0);
            file.Add("RelativePath", Uid(objects.Add(record.Path ?? string.Empty)));
            if (!string.IsNullOrEmpty(record.LinkTarget))
            {
                file.Add("Target", Uid(objects.Add(record.LinkTarget)));
            }
            byte[] digest = FromHex(record.DataHash);
            if (digest != null)
            {
                file.Add("Digest", Uid(objects.Add(digest)));
            }
            NSArray classes = new NSArray();
            classes.Add("MBFile");
            classes.Add("NSObject");
            NSDictionary fileClass = new NSDictionary();
            fileClass.Add("$classes", classes);
            fileClass.Add("$classname", "MBFile");
            file.Add("$class", Uid(objects.Add(fileClass)));

            NSDictionary top = new NSDictionary();
            top.Add("root", Uid(1));
            NSDictionary archive = new NSDictionary();
            archive.Add("$archiver", "NSKeyedArchiver");
            archive.Add("$objects", objects);
            archive.Add("$top", top);
            archive.Add("$version", 100000);
            return NSPropertyList.MakeNSKeyedArchiver(archive);
        }

        /// <summary>
        /// Manifest.mbdb: "mbdb" 05 00, then per record the domain, path, link target, digest and
        /// encryption key as [u16 length][bytes] (0xFFFF: none), mode (u16), inode (u64), user and
        /// group (u32), modified, accessed and created times (u32), size (u64), protection class
        /// (u8) and the properties; all big-endian.
        /// </summary>
        private static void WriteMbdb(string path, ICollection<MBFileRecord> records)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("mbdb"));
                writer.Write((byte)5);
                writer.Write((byte)0);
                foreach (MBFileRecord record in records)
                {
                    WriteString(writer, record.Domain == null ? null : Encoding.UTF8.GetBytes(record.Domain));
                    WriteString(writer, record.Path == null ? null : Encoding.UTF8.GetBytes(record.Path));
                    WriteString(writer, string.IsNullOrEmpty(record.LinkTarget) ? null : Encoding.UTF8.GetBytes(record.LinkTarget));
                    WriteString(writer, FromHex(record.DataHash));
                    WriteString(writer, null);
                    WriteBigEndian(writer, record.Mode, 2);
                    WriteBigEndian(writer, record.inode, 8);
                    WriteBigEndian(writer, record.UserId, 4);
                    WriteBigEndian(writer, record.GroupId, 4);
                    WriteBigEndian(writer, (ulong)ToUnixTime(record.TimeModify), 4);
                    WriteBigEndian(writer, (ulong)ToUnixTime(record.TimeAccess), 4);
                    WriteBigEndian(writer, (ulong)ToUnixTime(record.TimeCreated), 4);
                    WriteBigEndian(writer, (ulong)record.FileLength, 8);
                    writer.Write((byte)record.ProtectionClass);
                    MBFileRecord.Property[] properties = record.Properties ?? new MBFileRecord.Property[0];
                    writer.Write((byte)properties.Length);
                    foreach (MBFileRecord.Property property in properties)
                    {
                        WriteString(writer, property.Name == null ? null : Encoding.UTF8.GetBytes(property.Name));
                        WriteString(writer, property.Value);
                    }
                }
            }
        }

        private static void WriteString(BinaryWriter writer, byte[] value)
        {
            if (value == null)
            {
                writer.Write((byte)0xFF);
                writer.Write((byte)0xFF);
                return;
            }
            WriteBigEndian(writer, (ulong)value.Length, 2);
            writer.Write(value);
        }

        private static void WriteBigEndian(BinaryWriter writer, ulong value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                writer.Write((byte)(value >> (8 * i)));
            }
        }

        private static long ToUnixTime(DateTime time)
        {
            if (time == DateTime.MinValue)
            {
                return 0;
            }
            DateTime utc = time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>The bytes of a hex digest; null for none or for text that is not hex.</summary>
        private static byte[] FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0)
            {
                return null;
            }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out bytes[i]))
                {
                    return null;
                }
            }
            return bytes;
        }
    }
}

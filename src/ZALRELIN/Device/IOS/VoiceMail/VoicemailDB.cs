using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.VoiceMail
{
    /// <summary>
    /// The local copy of voicemail.db (table voicemail: ROWID, remote_uid, date, sender,
    /// duration, flags, trashed_date). The audio of voicemail N is Library/Voicemail/N.amr, kept
    /// in the same backup folder as the database. Changes are kept in one transaction until
    /// Commit.
    /// </summary>
    internal class VoicemailDB : IVoicemailDB, IDisposable
    {
        /// <summary>Bit of flags set once the voicemail was listened to.</summary>
        private const int FlagRead = 0x1;

        private readonly string dbPath;
        private readonly Version osVersion;
        private readonly bool writable;
        private readonly SqliteHelper helper;
        private SQLiteTransaction transaction;

        public VoicemailDB(string dbPath, Version osVersion, bool writable)
        {
            this.dbPath = dbPath;
            this.osVersion = osVersion;
            this.writable = writable;
            this.helper = new SqliteHelper(dbPath);
        }

        public bool Exists
        {
            get { return File.Exists(dbPath) && new FileInfo(dbPath).Length > 0; }
        }

        /// <summary>
        /// The voicemails, newest first, with the local path of their audio.
        /// </summary>
        public IEnumerable<IOSVoicemailRecord> GetItems()
        {
            List<IOSVoicemailRecord> records = new List<IOSVoicemailRecord>();
            using (SQLiteDataReader reader = helper.ExecuteReader(
                "select ROWID, remote_uid, date, sender, duration, flags, trashed_date from voicemail order by date desc"))
            {
                while (reader.Read())
                {
                    IOSVoicemailRecord record = new IOSVoicemailRecord();
                    record.Id = Convert.ToInt64(reader.GetValue(0));
                    record.uid = reader.IsDBNull(1) ? 0L : Convert.ToInt64(reader.GetValue(1));
                    record.AddedTime = record.ModifiedTime = DateTimeUtils.DateTimeFrom1970(reader.IsDBNull(2) ? 0L : Convert.ToInt64(reader.GetValue(2)));
                    record.Number = reader.IsDBNull(3) ? string.Empty : Convert.ToString(reader.GetValue(3));
                    record.Duration = reader.IsDBNull(4) ? 0d : Convert.ToDouble(reader.GetValue(4));
                    int flags = reader.IsDBNull(5) ? 0 : Convert.ToInt32(reader.GetValue(5));
                    long trashed = reader.IsDBNull(6) ? 0L : Convert.ToInt64(reader.GetValue(6));
                    record.State = trashed != 0 ? VoicemailState.Deleted : ((flags & FlagRead) != 0 ? VoicemailState.Read : VoicemailState.Unread);
                    record.Title = record.Number;
                    record.Extension = "amr";
                    record.FileName = record.Id.ToString() + ".amr";
                    record.LocalPath = GetAudioPath(record.FileName);
                    records.Add(record);
                }
            }
            return records;
        }

        /// <summary>
        /// Local path of a file of Library/Voicemail in the backup folder of the database: backup
        /// files are named by the SHA-1 of "HomeDomain-" and their device path, and sit in a
        /// sub-folder named by the first two letters of that name when the database does.
        /// </summary>
        private string GetAudioPath(string fileName)
        {
            string hash;
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] digest = sha1.ComputeHash(Encoding.UTF8.GetBytes("HomeDomain-Library/Voicemail/" + fileName));
                StringBuilder sb = new StringBuilder(digest.Length * 2);
                foreach (byte b in digest)
                {
                    sb.Append(b.ToString("x2"));
                }
                hash = sb.ToString();
            }
            string folder = Path.GetDirectoryName(Path.GetFullPath(dbPath));
            string dbName = Path.GetFileName(dbPath);
            if (dbName.Length > 2 && string.Equals(Path.GetFileName(folder), dbName.Substring(0, 2), StringComparison.OrdinalIgnoreCase))
            {
                return Path.Combine(Path.Combine(Path.GetDirectoryName(folder), hash.Substring(0, 2)), hash);
            }
            return Path.Combine(folder, hash);
        }

        private void BeginWrite()
        {
            if (!writable)
            {
                throw new InvalidOperationException("The voicemail database is open for reading.");
            }
            if (transaction == null)
            {
                helper.Open();
                transaction = helper.Connection.BeginTransaction();
            }
        }

        public int UpdateItem(Voicemail item)
        {
            BeginWrite();
            IOSVoicemailRecord record = item.Record;
            int flags = record.State == VoicemailState.Unread ? 0 : FlagRead;
            long trashed = record.State == VoicemailState.Deleted ? (long)DateTimeUtils.ToEpoch1970(DateTime.Now) : 0L;
            switch (item.ItemState)
            {
                case DataItemState.Added:
                    return helper.ExecuteNonQuery(
                        "insert into voicemail (ROWID, remote_uid, date, token, sender, callback_num, duration, expiration, trashed_date, flags) " +
                        "values (@id, @uid, @date, @token, @sender, @sender, @duration, 0, @trashed, @flags)",
                        new SQLiteParameter("@id", record.Id),
                        new SQLiteParameter("@uid", record.uid),
                        new SQLiteParameter("@date", (long)DateTimeUtils.ToEpoch1970(record.AddedTime)),
                        new SQLiteParameter("@token", string.Empty),
                        new SQLiteParameter("@sender", record.Number ?? string.Empty),
                        new SQLiteParameter("@duration", (int)Math.Round(record.Duration)),
                        new SQLiteParameter("@trashed", trashed),
                        new SQLiteParameter("@flags", flags));
                case DataItemState.Modified:
                    return helper.ExecuteNonQuery(
                        "update voicemail set sender = @sender, date = @date, duration = @duration, flags = @flags, trashed_date = @trashed where ROWID = @id",
                        new SQLiteParameter("@sender", record.Number ?? string.Empty),
                        new SQLiteParameter("@date", (long)DateTimeUtils.ToEpoch1970(record.AddedTime)),
                        new SQLiteParameter("@duration", (int)Math.Round(record.Duration)),
                        new SQLiteParameter("@flags", flags),
                        new SQLiteParameter("@trashed", trashed),
                        new SQLiteParameter("@id", record.Id));
                case DataItemState.Deleted:
                    return helper.ExecuteNonQuery("delete from voicemail where ROWID = @id", new SQLiteParameter("@id", record.Id));
                default:
                    return 0;
            }
        }

        public int ClearAll()
        {
            BeginWrite();
            return helper.ExecuteNonQuery("delete from voicemail");
        }

        /// <summary>Makes the changes so far permanent.</summary>
        public void Commit()
        {
            if (transaction != null)
            {
                transaction.Commit();
                transaction.Dispose();
                transaction = null;
            }
        }

        public void Dispose()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction.Dispose();
                transaction = null;
            }
            helper.Dispose();
        }
    }
}

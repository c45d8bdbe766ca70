using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The voice memo database of the Voice Memos app: Recordings.db (table ZRECORDING) before
    /// iOS 12, CloudRecordings.db (table ZCLOUDRECORDING) from iOS 12 on. Both are Core Data
    /// stores: times are seconds since 2001, the title is the custom label (the encrypted title
    /// column of later versions holds it too), the path is the memo's audio file.
    /// </summary>
    public class IOSRecordingDB : SqliteStoreDB, IIOSRecordingDB
    {
        private const string RecordingTable = "ZRECORDING";
        private const string CloudRecordingTable = "ZCLOUDRECORDING";
        private const string RecordingEntity = "Recording";
        private const string CloudRecordingEntity = "CloudRecording";

        private readonly Version version;

        public IOSRecordingDB(string dbPath, Version version)
            : base(dbPath, true)
        {
            this.version = version;
        }

        /// <summary>The system version of the device the database comes from.</summary>
        public Version Version
        {
            get { return version; }
        }

        /// <summary>
        /// The table of the memos: the one of the database's generation, the other one when the
        /// file holds only that.
        /// </summary>
        private string Table
        {
            get
            {
                string table = version != null && version.Major >= 12 ? CloudRecordingTable : RecordingTable;
                if (!HasTable(table))
                {
                    string other = table == CloudRecordingTable ? RecordingTable : CloudRecordingTable;
                    if (HasTable(other))
                    {
                        return other;
                    }
                }
                return table;
            }
        }

        private string TitleColumn(string table)
        {
            return FirstColumn(table, "ZCUSTOMLABEL", "ZENCRYPTEDTITLE");
        }

        private string SyncIdColumn(string table)
        {
            return FirstColumn(table, "ZIPODPERSISTENTID", "ZITUNESPERSISTENTID");
        }

        public IEnumerable<BaseIOSRecordingRecord> GetAllRecordings()
        {
            List<BaseIOSRecordingRecord> list = new List<BaseIOSRecordingRecord>();
            string table = Table;
            if (!Exists || !HasTable(table))
            {
                return list;
            }
            string sql = "SELECT Z_PK, " + Select(null, SyncIdColumn(table))
                + ", " + Select(null, TitleColumn(table))
                + ", " + Select(null, FirstColumn(table, "ZENCRYPTEDTITLE"))
                + ", " + Select(null, FirstColumn(table, "ZPATH"))
                + ", " + Select(null, FirstColumn(table, "ZDURATION", "ZLOCALDURATION"))
                + ", " + Select(null, FirstColumn(table, "ZDATE"))
                + ", " + Select(null, FirstColumn(table, "ZFOLDER"))
                + ", " + Select(null, FirstColumn(table, "ZFLAGS"))
                + ", " + Select(null, FirstColumn(table, "ZUNIQUEID"))
                + " FROM " + table + " ORDER BY Z_PK";
            using (SQLiteDataReader reader = Db.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    BaseIOSRecordingRecord record = new BaseIOSRecordingRecord();
                    record.Id = Long(reader, 0);
                    record.SyncId = Long(reader, 1);
                    record.Title = Text(reader, 2);
                    if (string.IsNullOrEmpty(record.Title))
                    {
                        record.Title = Text(reader, 3);
                    }
                    record.Path = Text(reader, 4);
                    record.Duration = reader.IsDBNull(5) ? 0d : Convert.ToDouble(reader.GetValue(5));
                    record.AddedTime = Date2001(reader, 6);
                    record.FolderId = Int(reader, 7);
                    record.flags = Int(reader, 8);
                    record.UniqueId = Text(reader, 9);
                    list.Add(record);
                }
            }
            return list;
        }

        public int UpdateItem(BaseRecordingItem<BaseIOSRecordingRecord> item, SyncItemAction action)
        {
            BeginWrite();
            string table = Table;
            if (!HasTable(table))
            {
                return 0;
            }
            BaseIOSRecordingRecord record = item.Record;
            SQLiteParameter id = new SQLiteParameter("@id", record.Id);
            switch (action)
            {
            case SyncItemAction.Add:
                return Insert(table, item);
            case SyncItemAction.Delete:
                return Db.ExecuteNonQuery("DELETE FROM " + table + " WHERE Z_PK = @id", id);
            case SyncItemAction.Modify:
                return Write(table, Values(table, record, false), "Z_PK = @id", id);
            }
            // A task without its own action writes what the item's state says. A memo whose save
            // was queued has had its changes accepted: a deleted one is then out of its list
            // (Detached), an added or changed one Unchanged, so it is written back over its row,
            // or added when the database has no row for it.
            switch (item.ItemState)
            {
            case DataItemState.Added:
                return Insert(table, item);
            case DataItemState.Deleted:
            case DataItemState.Detached:
                return Db.ExecuteNonQuery("DELETE FROM " + table + " WHERE Z_PK = @id", id);
            default:
                long rows = Db.ExecuteInt64Scalar("SELECT count(*) FROM " + table + " WHERE Z_PK = @id", id);
                if (rows > 0)
                {
                    return Write(table, Values(table, record, false), "Z_PK = @id", id);
                }
                return Insert(table, item);
            }
        }

        /// <summary>
        /// Adds the memo under the next free row id, which becomes the record's id; its path gets
        /// the item's file name in the folder the other memos' paths have (or the recordings folder
        /// of the system version). A memo whose file is not at its local path (its put failed) is
        /// not added.
        /// </summary>
        private int Insert(string table, BaseRecordingItem<BaseIOSRecordingRecord> item)
        {
            BaseIOSRecordingRecord record = item.Record;
            if (!File.Exists(record.Path))
            {
                return 0;
            }
            string entity = table == CloudRecordingTable ? CloudRecordingEntity : RecordingEntity;
            long pk = Math.Max(MaxOf(table, "Z_PK"), EntityMax(entity)) + 1;
            if (string.IsNullOrEmpty(record.UniqueId))
            {
                record.UniqueId = Guid.NewGuid().ToString().ToUpperInvariant();
            }
            Dictionary<string, object> values = Values(table, record, true);
            values["ZPATH"] = DevicePath(table, item.FileName);
            values["Z_PK"] = pk;
            int ent = EntityId(entity);
            if (ent >= 0)
            {
                values["Z_ENT"] = ent;
            }
            values["Z_OPT"] = 1;
            int count = Write(table, values, null);
            if (count > 0)
            {
                record.Id = pk;
                RaiseMaxPK(entity, pk);
            }
            return count;
        }

        private long EntityMax(string entity)
        {
            if (!HasTable("Z_PRIMARYKEY"))
            {
                return 0;
            }
            object value = Db.ExecuteScalar("SELECT Z_MAX FROM Z_PRIMARYKEY WHERE Z_NAME = @name", new SQLiteParameter("@name", entity));
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt64(value);
        }

        private Dictionary<string, object> Values(string table, BaseIOSRecordingRecord record, bool adding)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["ZCUSTOMLABEL"] = record.Title;
            values["ZENCRYPTEDTITLE"] = record.Title;
            values["ZCUSTOMLABELFORSORTING"] = record.Title;
            values["ZDURATION"] = record.Duration;
            values["ZDATE"] = ToDate2001(record.AddedTime);
            if (adding)
            {
                values["ZLOCALDURATION"] = record.Duration;
                values["ZUNIQUEID"] = record.UniqueId;
                values["ZFOLDER"] = record.FolderId == 0 ? (object)DBNull.Value : record.FolderId;
                values["ZFLAGS"] = record.flags;
                string syncColumn = SyncIdColumn(table);
                if (syncColumn != null && record.SyncId != 0)
                {
                    values[syncColumn] = record.SyncId;
                }
            }
            return values;
        }

        /// <summary>
        /// The path a new memo is kept under: its file name in the folder of the memos already
        /// there, or in the recordings folder of the system version when there are none.
        /// </summary>
        private string DevicePath(string table, string path)
        {
            string name = string.IsNullOrEmpty(path) ? path : UnixPath.GetFileName(path.Replace('\\', '/'));
            if (!HasColumn(table, "ZPATH"))
            {
                return name;
            }
            object other = Db.ExecuteScalar("SELECT ZPATH FROM " + table + " WHERE ZPATH IS NOT NULL ORDER BY Z_PK DESC LIMIT 1");
            string sample = other == null || other == DBNull.Value ? null : Convert.ToString(other);
            string dir;
            if (sample != null)
            {
                dir = sample.Contains("/") ? UnixPath.GetDirectoryName(sample) : null;
            }
            else
            {
                dir = version != null && version.Major >= 15 ? "/var/mobile/Library/Recordings" : "/var/mobile/Media/Recordings";
            }
            return string.IsNullOrEmpty(dir) ? name : UnixPath.Combine(dir, name);
        }

        public bool ClearAll()
        {
            BeginWrite();
            string table = Table;
            if (HasTable(table))
            {
                Db.ExecuteNonQuery("DELETE FROM " + table);
            }
            return true;
        }

        public bool ClearRecording()
        {
            if (!Exists)
            {
                return false;
            }
            ClearAll();
            Commit();
            return true;
        }
    }
}

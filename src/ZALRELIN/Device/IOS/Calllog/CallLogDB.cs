using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Calllog
{
    /// <summary>
    /// Opens the call history database of a device: from iOS 8 the Core Data store
    /// CallHistory.storedata (table ZCALLRECORD), before that call_history.db (table call).
    /// </summary>
    internal static class CallLogDB
    {
        /// <summary>
        /// The database at <paramref name="dbPath"/> for the iOS version; with
        /// <paramref name="writable"/> its changes are kept in a transaction until Commit.
        /// </summary>
        public static ICallLogDB GetDB(Version osVersion, string dbPath, bool writable)
        {
            if (osVersion.Major >= 8)
            {
                return new CallRecordDB(dbPath, writable);
            }
            return new CallHistoryDB(dbPath, writable);
        }

        /// <summary>
        /// What the two layouts share: the connection, its transaction and the row mapping.
        /// </summary>
        private abstract class SqliteCallLogDB : ICallLogDB
        {
            protected readonly string dbPath;
            protected readonly SqliteHelper helper;
            private readonly bool writable;
            private SQLiteTransaction transaction;
            private bool disposed;

            protected SqliteCallLogDB(string dbPath, bool writable)
            {
                this.dbPath = dbPath;
                this.writable = writable;
                this.helper = new SqliteHelper(dbPath);
            }

            public bool Exists
            {
                get { return File.Exists(dbPath) && new FileInfo(dbPath).Length > 0; }
            }

            protected void BeginWrite()
            {
                if (!writable)
                {
                    throw new InvalidOperationException("The call history database is open for reading.");
                }
                if (transaction == null)
                {
                    helper.Open();
                    transaction = helper.Connection.BeginTransaction();
                }
            }

            public abstract IEnumerable<BaseCalllogRecord> GetItems();

            public virtual IEnumerable<BaseCalllogRecord> GetDeletedItems()
            {
                // Neither layout marks a call as deleted: a deleted call leaves its table, and
                // only the recovery scan of the file finds it.
                return new BaseCalllogRecord[0];
            }

            public int UpdateCallItem(CallItem item, string regionName)
            {
                BeginWrite();
                switch (item.ItemState)
                {
                    case DataItemState.Added:
                        return Insert(item.Record, regionName);
                    case DataItemState.Modified:
                        return Update(item.Record);
                    case DataItemState.Deleted:
                        return Delete(item.Record.id);
                    default:
                        return 0;
                }
            }

            protected abstract int Insert(BaseCalllogRecord record, string regionName);

            protected abstract int Update(BaseCalllogRecord record);

            protected abstract int Delete(int id);

            public abstract int ClearAll();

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
                // Disposing twice (a caller may release the file early) does nothing more.
                if (disposed)
                {
                    return;
                }
                disposed = true;
                if (transaction != null)
                {
                    // Changes not committed are dropped.
                    transaction.Rollback();
                    transaction.Dispose();
                    transaction = null;
                }
                helper.Dispose();
            }

            protected static string Text(object value)
            {
                if (value == null || value is DBNull)
                {
                    return null;
                }
                byte[] bytes = value as byte[];
                return bytes != null ? System.Text.Encoding.UTF8.GetString(bytes) : Convert.ToString(value);
            }
        }

        /// <summary>
        /// CallHistory.storedata (iOS 8 and later): ZDATE counts seconds from 2001; ZORIGINATED
        /// marks an outgoing call and ZANSWERED an answered one.
        /// </summary>
        private sealed class CallRecordDB : SqliteCallLogDB
        {
            public CallRecordDB(string dbPath, bool writable)
                : base(dbPath, writable)
            {
            }

            public override IEnumerable<BaseCalllogRecord> GetItems()
            {
                List<BaseCalllogRecord> records = new List<BaseCalllogRecord>();
                using (SQLiteDataReader reader = helper.ExecuteReader(
                    "select Z_PK, ZADDRESS, cast(ZDATE as real), ZDURATION, ZORIGINATED, ZANSWERED, ZISO_COUNTRY_CODE from ZCALLRECORD order by ZDATE desc"))
                {
                    while (reader.Read())
                    {
                        BaseCalllogRecord record = new BaseCalllogRecord();
                        record.id = Convert.ToInt32(reader.GetValue(0));
                        record.number = Text(reader.GetValue(1));
                        record.time = DateTimeUtils.DateTimeFrom2001(reader.IsDBNull(2) ? 0d : Convert.ToDouble(reader.GetValue(2)));
                        record.duration = TimeSpan.FromSeconds(reader.IsDBNull(3) ? 0d : Convert.ToDouble(reader.GetValue(3)));
                        bool originated = !reader.IsDBNull(4) && Convert.ToInt32(reader.GetValue(4)) != 0;
                        bool answered = !reader.IsDBNull(5) && Convert.ToInt32(reader.GetValue(5)) != 0;
                        record.calltype = originated ? CallType.Outgoing : (answered ? CallType.Incoming : CallType.Missed);
                        record.extcalltype = ExtCallType.Normal;
                        record.countryCode = Text(reader.GetValue(6));
                        records.Add(record);
                    }
                }
                return records;
            }

            protected override int Insert(BaseCalllogRecord record, string regionName)
            {
                // Core Data hands out primary keys from Z_PRIMARYKEY: the new row takes Z_MAX + 1.
                int entity = helper.ExecuteIntScalar("select Z_ENT from Z_PRIMARYKEY where Z_NAME = @name", new SQLiteParameter("@name", "CallRecord"));
                int pk = helper.ExecuteIntScalar("select Z_MAX from Z_PRIMARYKEY where Z_NAME = @name", new SQLiteParameter("@name", "CallRecord")) + 1;
                int rows = helper.ExecuteNonQuery(
                    "insert into ZCALLRECORD (Z_PK, Z_ENT, Z_OPT, ZADDRESS, ZDATE, ZDURATION, ZORIGINATED, ZANSWERED, ZCALLTYPE, ZREAD, ZISO_COUNTRY_CODE, ZUNIQUE_ID) " +
                    "values (@pk, @ent, 1, @address, @date, @duration, @originated, @answered, 1, 1, @country, @unique)",
                    new SQLiteParameter("@pk", pk),
                    new SQLiteParameter("@ent", entity),
                    new SQLiteParameter("@address", record.number),
                    new SQLiteParameter("@date", DateTimeUtils.ToEpoch2001(record.time)),
                    new SQLiteParameter("@duration", record.duration.TotalSeconds),
                    new SQLiteParameter("@originated", record.calltype == CallType.Outgoing ? 1 : 0),
                    new SQLiteParameter("@answered", record.calltype == CallType.Missed ? 0 : 1),
                    new SQLiteParameter("@country", string.IsNullOrEmpty(record.countryCode) ? (regionName ?? string.Empty).ToLowerInvariant() : record.countryCode),
                    new SQLiteParameter("@unique", Guid.NewGuid().ToString().ToUpperInvariant()));
                if (rows > 0)
                {
                    helper.ExecuteNonQuery("update Z_PRIMARYKEY set Z_MAX = @max where Z_NAME = @name",
                        new SQLiteParameter("@max", pk), new SQLiteParameter("@name", "CallRecord"));
                    record.id = pk;
                }
                return rows;
            }

            protected override int Update(BaseCalllogRecord record)
            {
                return helper.ExecuteNonQuery(
                    "update ZCALLRECORD set ZADDRESS = @address, ZDATE = @date, ZDURATION = @duration, ZORIGINATED = @originated, ZANSWERED = @answered, Z_OPT = Z_OPT + 1 where Z_PK = @pk",
                    new SQLiteParameter("@address", record.number),
                    new SQLiteParameter("@date", DateTimeUtils.ToEpoch2001(record.time)),
                    new SQLiteParameter("@duration", record.duration.TotalSeconds),
                    new SQLiteParameter("@originated", record.calltype == CallType.Outgoing ? 1 : 0),
                    new SQLiteParameter("@answered", record.calltype == CallType.Missed ? 0 : 1),
                    new SQLiteParameter("@pk", record.id));
            }

            protected override int Delete(int id)
            {
                return helper.ExecuteNonQuery("delete from ZCALLRECORD where Z_PK = @pk", new SQLiteParameter("@pk", id));
            }

            public override int ClearAll()
            {
                BeginWrite();
                return helper.ExecuteNonQuery("delete from ZCALLRECORD");
            }
        }

        /// <summary>
        /// call_history.db (before iOS 8): date counts seconds from 1970; bit 0 of flags marks an
        /// outgoing call, and an incoming call of no duration was missed.
        /// </summary>
        private sealed class CallHistoryDB : SqliteCallLogDB
        {
            private const int FlagIncoming = 4;
            private const int FlagOutgoing = 5;

            public CallHistoryDB(string dbPath, bool writable)
                : base(dbPath, writable)
            {
            }

            public override IEnumerable<BaseCalllogRecord> GetItems()
            {
                List<BaseCalllogRecord> records = new List<BaseCalllogRecord>();
                using (SQLiteDataReader reader = helper.ExecuteReader(
                    "select ROWID, address, date, duration, flags, country_code from call order by date desc"))
                {
                    while (reader.Read())
                    {
                        BaseCalllogRecord record = new BaseCalllogRecord();
                        record.id = Convert.ToInt32(reader.GetValue(0));
                        record.number = Text(reader.GetValue(1));
                        record.time = DateTimeUtils.DateTimeFrom1970(reader.IsDBNull(2) ? 0L : Convert.ToInt64(reader.GetValue(2)));
                        int seconds = reader.IsDBNull(3) ? 0 : Convert.ToInt32(reader.GetValue(3));
                        record.duration = TimeSpan.FromSeconds(seconds);
                        int flags = reader.IsDBNull(4) ? 0 : Convert.ToInt32(reader.GetValue(4));
                        record.calltype = (flags & 1) != 0 ? CallType.Outgoing : (seconds > 0 ? CallType.Incoming : CallType.Missed);
                        record.extcalltype = ExtCallType.Normal;
                        record.countryCode = Text(reader.GetValue(5));
                        records.Add(record);
                    }
                }
                return records;
            }

            protected override int Insert(BaseCalllogRecord record, string regionName)
            {
                int rows = helper.ExecuteNonQuery(
                    "insert into call (address, date, duration, flags, id, read) values (@address, @date, @duration, @flags, -1, 1)",
                    new SQLiteParameter("@address", record.number),
                    new SQLiteParameter("@date", (long)DateTimeUtils.ToEpoch1970(record.time)),
                    new SQLiteParameter("@duration", record.calltype == CallType.Missed ? 0 : (int)record.duration.TotalSeconds),
                    new SQLiteParameter("@flags", record.calltype == CallType.Outgoing ? FlagOutgoing : FlagIncoming));
                if (rows > 0)
                {
                    record.id = (int)helper.GetLastInsertRowId();
                }
                return rows;
            }

            protected override int Update(BaseCalllogRecord record)
            {
                return helper.ExecuteNonQuery(
                    "update call set address = @address, date = @date, duration = @duration, flags = @flags where ROWID = @id",
                    new SQLiteParameter("@address", record.number),
                    new SQLiteParameter("@date", (long)DateTimeUtils.ToEpoch1970(record.time)),
                    new SQLiteParameter("@duration", record.calltype == CallType.Missed ? 0 : (int)record.duration.TotalSeconds),
                    new SQLiteParameter("@flags", record.calltype == CallType.Outgoing ? FlagOutgoing : FlagIncoming),
                    new SQLiteParameter("@id", record.id));
            }

            protected override int Delete(int id)
            {
                return helper.ExecuteNonQuery("delete from call where ROWID = @id", new SQLiteParameter("@id", id));
            }

            public override int ClearAll()
            {
                BeginWrite();
                return helper.ExecuteNonQuery("delete from call");
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Safari's History.db (iOS 8 and later): one "history_items" row a page (url, visit_count)
    /// and one "history_visits" row a visit (history_item, visit_time in seconds since 2001, title).
    /// A page's title and time are those of its latest visit.
    /// </summary>
    public class BrowserHistoryDB : IBrowserHistoryDB
    {
        private readonly string dbPath;
        private readonly Version version;
        private readonly bool writable;
        private readonly SqliteHelper db;
        private SQLiteTransaction transaction;
        private bool disposed;

        /// <summary>
        /// The database at <paramref name="dbPath"/>; only a writable one takes changes.
        /// </summary>
        public BrowserHistoryDB(string dbPath, Version version, bool writable)
        {
            this.dbPath = dbPath;
            this.version = version;
            this.writable = writable;
            this.db = new SqliteHelper(dbPath);
        }

        /// <summary>The system version of the device the database comes from.</summary>
        public Version Version
        {
            get { return version; }
        }

        public bool Exists
        {
            get { return File.Exists(dbPath); }
        }

        /// <summary>Every page with its latest title and visit, the latest first.</summary>
        public IEnumerable<BaseBrowserHistoryRecord> GetItems()
        {
            List<BaseBrowserHistoryRecord> list = new List<BaseBrowserHistoryRecord>();
            string sql = "SELECT i.id, i.url, i.visit_count,"
                + " (SELECT v.title FROM history_visits v WHERE v.history_item = i.id ORDER BY v.visit_time DESC LIMIT 1),"
                + " (SELECT max(v.visit_time) FROM history_visits v WHERE v.history_item = i.id)"
                + " FROM history_items i ORDER BY 5 DESC, i.id";
            using (SQLiteDataReader reader = db.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    BaseBrowserHistoryRecord record = new BaseBrowserHistoryRecord();
                    record.id = reader.GetInt32(0);
                    record.url = reader.IsDBNull(1) ? null : reader.GetString(1);
                    record.visitcount = reader.IsDBNull(2) ? 0 : Convert.ToInt32(reader.GetValue(2));
                    record.title = reader.IsDBNull(3) ? null : Convert.ToString(reader.GetValue(3));
                    record.visittime = reader.IsDBNull(4) ? DateTime.MinValue : DateTimeUtils.DateTimeFrom2001(Convert.ToDouble(reader.GetValue(4)));
                    list.Add(record);
                }
            }
            return list;
        }

        /// <summary>
        /// Writes the page by its state: an added page gets its row and one visit, a changed one
        /// its url, count and the title and time of its latest visit, a deleted one loses its row
        /// and visits. Gives the rows changed.
        /// </summary>
        public int UpdateItem(BaseBrowserHistory<BaseBrowserHistoryRecord> item)
        {
            CheckWritable();
            BaseBrowserHistoryRecord record = item.Record;
            SQLiteParameter id = new SQLiteParameter("@id", record.id);
            DateTime time = record.visittime == DateTime.MinValue ? DateTime.Now : record.visittime;
            switch (item.ItemState)
            {
            case DataItemState.Added:
                {
                    int count = db.ExecuteNonQuery("INSERT INTO history_items (url, visit_count, daily_visit_counts, should_recompute_derived_visit_counts, visit_count_score)"
                        + " VALUES (@url, @count, @daily, 1, 0)",
                        new SQLiteParameter("@url", record.url ?? string.Empty),
                        new SQLiteParameter("@count", Math.Max(record.visitcount, 1)),
                        new SQLiteParameter("@daily", new byte[0]));
                    record.id = (int)db.GetLastInsertRowId();
                    count += db.ExecuteNonQuery("INSERT INTO history_visits (history_item, visit_time, title) VALUES (@id, @time, @title)",
                        new SQLiteParameter("@id", record.id),
                        new SQLiteParameter("@time", DateTimeUtils.ToEpoch2001(time)),
                        new SQLiteParameter("@title", (object)record.title ?? DBNull.Value));
                    return count;
                }
            case DataItemState.Modified:
                {
                    int count = db.ExecuteNonQuery("UPDATE history_items SET url = @url, visit_count = @count WHERE id = @id",
                        id, new SQLiteParameter("@url", record.url ?? string.Empty), new SQLiteParameter("@count", record.visitcount));
                    if (count > 0)
                    {
                        db.ExecuteNonQuery("UPDATE history_visits SET title = @title, visit_time = @time WHERE id ="
                            + " (SELECT id FROM history_visits WHERE history_item = @id ORDER BY visit_time DESC LIMIT 1)",
                            id, new SQLiteParameter("@title", (object)record.title ?? DBNull.Value),
                            new SQLiteParameter("@time", DateTimeUtils.ToEpoch2001(time)));
                    }
                    return count;
                }
            case DataItemState.Deleted:
                {
                    int count = DeleteVisits("history_item = @id", id);
                    return count + db.ExecuteNonQuery("DELETE FROM history_items WHERE id = @id", id);
                }
            default:
                return 0;
            }
        }

        /// <summary>Deletes every page and visit; gives the number of pages deleted.</summary>
        public int ClearAll()
        {
            CheckWritable();
            DeleteVisits("1 = 1");
            return db.ExecuteNonQuery("DELETE FROM history_items");
        }

        /// <summary>Starts a transaction for the writes up to EndUpdate.</summary>
        public void BeginUpdate()
        {
            CheckWritable();
            if (transaction == null)
            {
                db.Open();
                transaction = db.Connection.BeginTransaction();
            }
        }

        /// <summary>Commits the writes since BeginUpdate.</summary>
        public void EndUpdate()
        {
            if (transaction != null)
            {
                transaction.Commit();
                transaction.Dispose();
                transaction = null;
            }
        }

        /// <summary>Ends an open update (its writes are kept) and closes the file.</summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                EndUpdate();
                db.Dispose();
            }
        }

        /// <summary>
        /// Deletes the visits matching the condition; the redirect links between visits are cut
        /// first, as they refer to other visits.
        /// </summary>
        private int DeleteVisits(string condition, params SQLiteParameter[] parameters)
        {
            db.ExecuteNonQuery("UPDATE history_visits SET redirect_source = NULL WHERE redirect_source IN (SELECT id FROM history_visits WHERE " + condition + ")", parameters);
            db.ExecuteNonQuery("UPDATE history_visits SET redirect_destination = NULL WHERE redirect_destination IN (SELECT id FROM history_visits WHERE " + condition + ")", parameters);
            return db.ExecuteNonQuery("DELETE FROM history_visits WHERE " + condition, parameters);
        }

        private void CheckWritable()
        {
            if (!writable)
            {
                throw new InvalidOperationException("The history database was opened read-only: " + dbPath);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Safari's Bookmarks.db pulled from the device: the "bookmarks" table, a tree under the root
    /// row (id 0). A row's parent is "parent", its place among its siblings "order_index", its sync
    /// identity "external_uuid"; num_children of a folder is kept equal to its child count. Columns
    /// that older system versions lack are left out.
    /// </summary>
    public class BookmarkDB : IBookmarkDB
    {
        // Passed to SQLiteParameter as (object)RootId: the constant 0 alone would pick the
        // constructor taking a DbType and leave the parameter's value null.
        private const int RootId = 0;

        private readonly string dbPath;
        private readonly Version version;
        private readonly bool writable;
        private readonly SqliteHelper db;
        private HashSet<string> columns;
        private SQLiteTransaction transaction;
        private bool disposed;

        /// <summary>
        /// The database at <paramref name="dbPath"/>; only a writable one takes changes.
        /// </summary>
        public BookmarkDB(string dbPath, Version version, bool writable)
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

        /// <summary>
        /// Every bookmark and folder but the root, grouped by parent with the siblings in their
        /// order. Rows the device marked deleted for its sync are left out.
        /// </summary>
        public IEnumerable<BaseIOSBookmarkRecord> GetItems()
        {
            List<BaseIOSBookmarkRecord> list = new List<BaseIOSBookmarkRecord>();
            string sql = "SELECT b.id, b.title, b.url, b.parent, b.type, b.order_index, " + Column("external_uuid", "b") + ", "
                + Column("external_uuid", "p") + ", " + Column("editable", "b") + ", " + Column("deletable", "b") + ", "
                + Column("syncable", "b")
                + " FROM bookmarks b LEFT JOIN bookmarks p ON p.id = b.parent WHERE b.id <> @root"
                + (HasColumn("deleted") ? " AND ifnull(b.deleted, 0) = 0" : string.Empty)
                + " ORDER BY b.parent, b.order_index, b.id";
            using (SQLiteDataReader reader = db.ExecuteReader(sql, new SQLiteParameter("@root", (object)RootId)))
            {
                while (reader.Read())
                {
                    BaseIOSBookmarkRecord record = new BaseIOSBookmarkRecord();
                    record.id = reader.GetInt32(0);
                    record.title = Text(reader, 1);
                    record.url = Text(reader, 2);
                    record.parentid = Int(reader, 3, RootId);
                    record.type = Int(reader, 4, 0) == 1 ? BookmarkType.BookmarkDir : BookmarkType.Bookmark;
                    record.position = Int(reader, 5, 0);
                    record.syncId = Text(reader, 6);
                    record.parentSyncId = Text(reader, 7);
                    record.editable = Int(reader, 8, 1);
                    record.deletable = Int(reader, 9, 1);
                    record.syncable = Int(reader, 10, 1) != 0;
                    list.Add(record);
                }
            }
            return list;
        }

        /// <summary>
        /// Writes the item by its state: an added item becomes a row with its own id, a changed one
        /// updates its row, a deleted one removes its row and, for a folder, everything below it.
        /// Gives the rows changed (0 for an unchanged item or a row that is not there).
        /// </summary>
        public int UpdateItem(BaseIOSBookmark<BaseIOSBookmarkRecord> item)
        {
            CheckWritable();
            BaseIOSBookmarkRecord record = item.Record;
            SQLiteParameter id = new SQLiteParameter("@id", record.id);
            int count;
            switch (item.ItemState)
            {
            case DataItemState.Added:
                {
                    Dictionary<string, object> values = Values(record);
                    values["id"] = record.id;
                    values["special_id"] = 0;
                    values["num_children"] = 0;
                    values["editable"] = 1;
                    values["deletable"] = 1;
                    values["hidden"] = 0;
                    values["added"] = 1;
                    values["deleted"] = 0;
                    if (string.IsNullOrEmpty(record.syncId))
                    {
                        record.syncId = Guid.NewGuid().ToString().ToUpperInvariant();
                    }
                    values["external_uuid"] = record.syncId;
                    List<string> names = new List<string>();
                    List<SQLiteParameter> parameters = Parameters(values, names);
                    count = db.ExecuteNonQuery("INSERT INTO bookmarks (" + string.Join(", ", names.ToArray())
                        + ") VALUES (@" + string.Join(", @", names.ToArray()) + ")", parameters.ToArray());
                    UpdateChildCount(record.parentid);
                    break;
                }
            case DataItemState.Modified:
                {
                    int oldParent = Convert.ToInt32(db.ExecuteScalar("SELECT ifnull(parent, 0) FROM bookmarks WHERE id = @id", id) ?? RootId);
                    List<string> names = new List<string>();
                    List<SQLiteParameter> parameters = Parameters(Values(record), names);
                    List<string> sets = new List<string>();
                    foreach (string name in names)
                    {
                        sets.Add(name + " = @" + name);
                    }
                    parameters.Add(id);
                    count = db.ExecuteNonQuery("UPDATE bookmarks SET " + string.Join(", ", sets.ToArray()) + " WHERE id = @id", parameters.ToArray());
                    if (oldParent != record.parentid)
                    {
                        UpdateChildCount(oldParent);
                        UpdateChildCount(record.parentid);
                    }
                    break;
                }
            case DataItemState.Deleted:
                {
                    object parent = db.ExecuteScalar("SELECT parent FROM bookmarks WHERE id = @id", id);
                    count = DeleteTree(record.id);
                    if (parent != null)
                    {
                        UpdateChildCount(Convert.ToInt32(parent));
                    }
                    break;
                }
            default:
                count = 0;
                break;
            }
            return count;
        }

        /// <summary>
        /// Deletes every bookmark and folder the user may delete (the root and the device's own
        /// folders stay); gives the number of rows deleted.
        /// </summary>
        public int ClearAll()
        {
            CheckWritable();
            string where = "id <> @root" + (HasColumn("deletable") ? " AND ifnull(deletable, 1) <> 0" : string.Empty)
                + (HasColumn("special_id") ? " AND ifnull(special_id, 0) = 0" : string.Empty);
            int count = db.ExecuteNonQuery("DELETE FROM bookmarks WHERE " + where, new SQLiteParameter("@root", (object)RootId));
            // Rows left under a deleted folder go too, as they can no longer be reached.
            int orphans;
            do
            {
                orphans = db.ExecuteNonQuery("DELETE FROM bookmarks WHERE id <> @root AND parent IS NOT NULL AND parent NOT IN (SELECT id FROM bookmarks)",
                    new SQLiteParameter("@root", (object)RootId));
                count += orphans;
            }
            while (orphans > 0);
            if (HasColumn("num_children"))
            {
                db.ExecuteNonQuery("UPDATE bookmarks SET num_children = (SELECT count(*) FROM bookmarks c WHERE c.parent = bookmarks.id) WHERE type = 1");
            }
            return count;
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

        private void CheckWritable()
        {
            if (!writable)
            {
                throw new InvalidOperationException("The bookmark database was opened read-only: " + dbPath);
            }
        }

        private Dictionary<string, object> Values(BaseIOSBookmarkRecord record)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["title"] = record.title ?? string.Empty;
            values["url"] = record.type == BookmarkType.BookmarkDir ? null : record.url;
            values["parent"] = record.parentid;
            values["type"] = record.type == BookmarkType.BookmarkDir ? 1 : 0;
            values["order_index"] = record.position;
            values["last_modified"] = DateTimeUtils.ToEpoch2001(DateTime.Now);
            return values;
        }

        /// <summary>The parameters of the values whose column the table has; their names go in names.</summary>
        private List<SQLiteParameter> Parameters(Dictionary<string, object> values, List<string> names)
        {
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            foreach (KeyValuePair<string, object> pair in values)
            {
                if (HasColumn(pair.Key))
                {
                    names.Add(pair.Key);
                    parameters.Add(new SQLiteParameter("@" + pair.Key, pair.Value ?? DBNull.Value));
                }
            }
            return parameters;
        }

        private int DeleteTree(int id)
        {
            int count = 0;
            foreach (long child in db.ExecuteList<long>("SELECT id FROM bookmarks WHERE parent = @id", new SQLiteParameter("@id", id)))
            {
                count += DeleteTree((int)child);
            }
            count += db.ExecuteNonQuery("DELETE FROM bookmarks WHERE id = @id", new SQLiteParameter("@id", id));
            return count;
        }

        private void UpdateChildCount(int folderId)
        {
            if (HasColumn("num_children"))
            {
                db.ExecuteNonQuery("UPDATE bookmarks SET num_children = (SELECT count(*) FROM bookmarks WHERE parent = @id) WHERE id = @id",
                    new SQLiteParameter("@id", folderId));
            }
        }

        private string Column(string column, string alias)
        {
            return HasColumn(column) ? alias + "." + column : "NULL";
        }

        private bool HasColumn(string column)
        {
            if (columns == null)
            {
                columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (SQLiteDataReader reader = db.ExecuteReader("PRAGMA table_info(bookmarks)"))
                {
                    while (reader.Read())
                    {
                        columns.Add(reader.GetString(1));
                    }
                }
            }
            return columns.Contains(column);
        }

        private static string Text(SQLiteDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : Convert.ToString(reader.GetValue(index), System.Globalization.CultureInfo.InvariantCulture);
        }

        private static int Int(SQLiteDataReader reader, int index, int defaultValue)
        {
            return reader.IsDBNull(index) ? defaultValue : Convert.ToInt32(reader.GetValue(index), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// notes.sqlite of the Notes app before iOS 9, a Core Data store: the folders are the
    /// accounts' stores (ZSTORE), a note (ZNOTE) belongs to one store and keeps its text in a
    /// ZNOTEBODY row. Notes flagged deleted (ZDELETEDFLAG) are left out. This store keeps no
    /// attachments the Notes app of those versions shows, so none are read or written. Ids are the
    /// rows' primary keys (Z_PK).
    /// </summary>
    public class NotesSqliteDB : SqliteStoreDB, INotesDB
    {
        private const string StoreEntity = "Store";
        private const string NoteEntity = "Note";
        private const string NoteBodyEntity = "NoteBody";

        private readonly Version version;

        /// <summary>
        /// The store at <paramref name="dbPath"/>. A writable store that is not there yet is made
        /// with the tables and entities this class uses, and no rows.
        /// </summary>
        public NotesSqliteDB(string dbPath, Version version, bool writable)
            : base(dbPath, writable)
        {
            this.version = version;
            if (writable && !Exists)
            {
                CreateStore();
            }
        }

        /// <summary>The system version of the device the store comes from.</summary>
        public Version Version
        {
            get { return version; }
        }

        /// <summary>The largest primary key of the folders and notes.</summary>
        public int GetMaxPK()
        {
            return (int)Math.Max(MaxOf("ZSTORE", "Z_PK"), MaxOf("ZNOTE", "Z_PK"));
        }

        /// <summary>The stores, in key order.</summary>
        public IEnumerable<BaseIOSNoteFolderRecord> GetFolders()
        {
            List<BaseIOSNoteFolderRecord> list = new List<BaseIOSNoteFolderRecord>();
            string sql = "SELECT Z_PK, " + Select(null, FirstColumn("ZSTORE", "ZNAME")) + ", "
                + Select(null, FirstColumn("ZSTORE", "ZEXTERNALIDENTIFIER")) + " FROM ZSTORE ORDER BY Z_PK";
            using (SQLiteDataReader reader = Db.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    BaseIOSNoteFolderRecord record = new BaseIOSNoteFolderRecord();
                    record.id = reader.GetInt32(0);
                    record.title = Text(reader, 1);
                    record.syncId = Text(reader, 2);
                    record.kind = MediaFolderKind.Normal;
                    record.category = MediaFolderCategory.Normal;
                    list.Add(record);
                }
            }
            return list;
        }

        /// <summary>The notes of the store with their text.</summary>
        public IEnumerable<BaseNoteRecord> GetItems(BaseNoteFolder<BaseIOSNoteFolderRecord> folder)
        {
            List<BaseNoteRecord> list = new List<BaseNoteRecord>();
            string sql = "SELECT n.Z_PK, n.ZSTORE, n.ZTITLE, " + Select("n", FirstColumn("ZNOTE", "ZSUMMARY")) + ", "
                + Select("n", FirstColumn("ZNOTE", "ZAUTHOR")) + ", n.ZCREATIONDATE, n.ZMODIFICATIONDATE, "
                + Select("n", FirstColumn("ZNOTE", "ZGUID")) + ", b.ZCONTENT FROM ZNOTE n LEFT JOIN ZNOTEBODY b ON "
                + (HasColumn("ZNOTE", "ZBODY") ? "b.Z_PK = n.ZBODY" : "b.ZOWNER = n.Z_PK")
                + " WHERE n.ZSTORE = @folder" + (HasColumn("ZNOTE", "ZDELETEDFLAG") ? " AND ifnull(n.ZDELETEDFLAG, 0) = 0" : string.Empty)
                + " ORDER BY n.Z_PK";
            using (SQLiteDataReader reader = Db.ExecuteReader(sql, new SQLiteParameter("@folder", folder.Id)))
            {
                while (reader.Read())
                {
                    BaseNoteRecord record = new BaseNoteRecord();
                    record.id = reader.GetInt32(0);
                    record.folderId = Int(reader, 1);
                    record.title = Text(reader, 2);
                    record.summary = Text(reader, 3);
                    record.snippet = record.summary;
                    record.author = Text(reader, 4);
                    record.addedTime = Date2001(reader, 5);
                    record.modifiedTime = Date2001(reader, 6);
                    record.syncId = Text(reader, 7);
                    record.content = Text(reader, 8);
                    record.mimeType = IsHtml(record.content) ? "text/html" : "text/plain";
                    list.Add(record);
                }
            }
            return list;
        }

        /// <summary>None: notes of this store have no attachments.</summary>
        public IEnumerable<BaseIOSNoteAttachmentRecord> GetAttachments(BaseNoteItem<BaseNoteRecord> note)
        {
            return new List<BaseIOSNoteAttachmentRecord>();
        }

        /// <summary>None: notes of this store have no attachments.</summary>
        public IEnumerable<BaseIOSNoteAttachmentThumbnailRecord> GetThumbnails(BaseIOSNoteAttachmentRecord attachment)
        {
            return new List<BaseIOSNoteAttachmentThumbnailRecord>();
        }

        /// <summary>
        /// Writes the folder by its state: an added folder becomes a store keyed by its id in the
        /// account of the existing stores, a changed one gets its name, a deleted one goes with its
        /// notes. Gives the rows changed.
        /// </summary>
        public int UpdateFolder(BaseNoteFolder<BaseIOSNoteFolderRecord> folder)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["ZNAME"] = folder.Title ?? string.Empty;
            switch (folder.ItemState)
            {
            case DataItemState.Added:
                {
                    BeginWrite();
                    values["Z_PK"] = folder.Id;
                    values["Z_ENT"] = EntityId(StoreEntity);
                    values["Z_OPT"] = 1;
                    if (HasColumn("ZSTORE", "ZACCOUNT"))
                    {
                        values["ZACCOUNT"] = Db.ExecuteScalar("SELECT min(ZACCOUNT) FROM ZSTORE") ?? DBNull.Value;
                    }
                    int count = Write("ZSTORE", values, null);
                    RaiseMaxPK(StoreEntity, folder.Id);
                    return count;
                }
            case DataItemState.Modified:
                BeginWrite();
                return Write("ZSTORE", values, "Z_PK = @id", new SQLiteParameter("@id", folder.Id));
            case DataItemState.Deleted:
                {
                    BeginWrite();
                    int count = 0;
                    foreach (long note in Db.ExecuteList<long>("SELECT Z_PK FROM ZNOTE WHERE ZSTORE = @id", new SQLiteParameter("@id", folder.Id)))
                    {
                        count += DeleteNote(note);
                    }
                    count += Db.ExecuteNonQuery("DELETE FROM ZSTORE WHERE Z_PK = @id", new SQLiteParameter("@id", folder.Id));
                    return count;
                }
            default:
                return 0;
            }
        }

        /// <summary>
        /// Writes the note by its state: an added note becomes a row keyed by its id in its store
        /// with a new body, a changed one gets its fields and body text, a deleted one goes with
        /// its body. Gives the rows changed.
        /// </summary>
        public int UpdateItem(BaseNoteItem<BaseNoteRecord> note)
        {
            switch (note.ItemState)
            {
            case DataItemState.Added:
                {
                    BeginWrite();
                    if (string.IsNullOrEmpty(note.Record.syncId))
                    {
                        note.Record.syncId = Guid.NewGuid().ToString().ToUpperInvariant();
                    }
                    if (note.AddedTime == DateTime.MinValue)
                    {
                        note.AddedTime = DateTime.Now;
                    }
                    long body = MaxOf("ZNOTEBODY", "Z_PK") + 1;
                    Dictionary<string, object> bodyValues = new Dictionary<string, object>();
                    bodyValues["Z_PK"] = body;
                    bodyValues["Z_ENT"] = EntityId(NoteBodyEntity);
                    bodyValues["Z_OPT"] = 1;
                    bodyValues["ZOWNER"] = note.Id;
                    bodyValues["ZCONTENT"] = note.Content ?? string.Empty;
                    Write("ZNOTEBODY", bodyValues, null);
                    RaiseMaxPK(NoteBodyEntity, body);

                    Dictionary<string, object> values = NoteValues(note);
                    values["Z_PK"] = note.Id;
                    values["Z_ENT"] = EntityId(NoteEntity);
                    values["Z_OPT"] = 1;
                    values["ZSTORE"] = note.Record.folderId;
                    values["ZBODY"] = body;
                    values["ZCREATIONDATE"] = ToDate2001(note.AddedTime);
                    values["ZGUID"] = note.Record.syncId;
                    values["ZINTEGERID"] = note.Id;
                    values["ZDELETEDFLAG"] = 0;
                    values["ZCONTENTTYPE"] = 0;
                    int count = Write("ZNOTE", values, null);
                    RaiseMaxPK(NoteEntity, note.Id);
                    return count;
                }
            case DataItemState.Modified:
                {
                    BeginWrite();
                    int count = Write("ZNOTE", NoteValues(note), "Z_PK = @id", new SQLiteParameter("@id", note.Id));
                    if (count > 0)
                    {
                        Db.ExecuteNonQuery("UPDATE ZNOTEBODY SET ZCONTENT = @content WHERE "
                            + (HasColumn("ZNOTE", "ZBODY") ? "Z_PK = (SELECT ZBODY FROM ZNOTE WHERE Z_PK = @id)" : "ZOWNER = @id"),
                            new SQLiteParameter("@content", note.Content ?? string.Empty), new SQLiteParameter("@id", note.Id));
                    }
                    return count;
                }
            case DataItemState.Deleted:
                BeginWrite();
                return DeleteNote(note.Id);
            default:
                return 0;
            }
        }

        /// <summary>Not kept by this store: nothing is written (0 rows).</summary>
        public int UpdateAttachment(BaseIOSNoteAttachment<BaseIOSNoteAttachmentRecord> attachment)
        {
            return 0;
        }

        /// <summary>Deletes every note with its body; the stores stay. Gives the rows deleted.</summary>
        public int ClearAll()
        {
            BeginWrite();
            int count = Db.ExecuteNonQuery("DELETE FROM ZNOTEBODY");
            count += Db.ExecuteNonQuery("DELETE FROM ZNOTE");
            return count;
        }

        private Dictionary<string, object> NoteValues(BaseNoteItem<BaseNoteRecord> note)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["ZTITLE"] = note.Title ?? string.Empty;
            values["ZSUMMARY"] = note.Summary ?? note.Snippet;
            values["ZAUTHOR"] = note.Author;
            values["ZMODIFICATIONDATE"] = ToDate2001(note.ModifiedTime == DateTime.MinValue ? DateTime.Now : note.ModifiedTime);
            return values;
        }

        private int DeleteNote(long id)
        {
            int count = Db.ExecuteNonQuery("DELETE FROM ZNOTEBODY WHERE ZOWNER = @id"
                + (HasColumn("ZNOTE", "ZBODY") ? " OR Z_PK = (SELECT ZBODY FROM ZNOTE WHERE Z_PK = @id)" : string.Empty),
                new SQLiteParameter("@id", id));
            count += Db.ExecuteNonQuery("DELETE FROM ZNOTE WHERE Z_PK = @id", new SQLiteParameter("@id", id));
            return count;
        }

        private void CreateStore()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(DBPath));
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            BeginWrite();
            Db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER)");
            Db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS ZSTORE (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZACCOUNT INTEGER, ZNAME VARCHAR, ZEXTERNALIDENTIFIER VARCHAR)");
            Db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS ZNOTE (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCONTENTTYPE INTEGER, ZDELETEDFLAG INTEGER, "
                + "ZINTEGERID INTEGER, ZBODY INTEGER, ZSTORE INTEGER, ZCREATIONDATE TIMESTAMP, ZMODIFICATIONDATE TIMESTAMP, ZAUTHOR VARCHAR, ZGUID VARCHAR, "
                + "ZSUMMARY VARCHAR, ZTITLE VARCHAR)");
            Db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS ZNOTEBODY (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZOWNER INTEGER, ZCONTENT VARCHAR)");
            string[] entities = { NoteEntity, NoteBodyEntity, StoreEntity };
            for (int i = 0; i < entities.Length; i++)
            {
                Db.ExecuteNonQuery("INSERT OR IGNORE INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (@ent, @name, 0, 0)",
                    new SQLiteParameter("@ent", i + 1), new SQLiteParameter("@name", entities[i]));
            }
            Commit();
            ResetSchema();
        }

        /// <summary>Whether the text is marked up (the store keeps note bodies as HTML).</summary>
        private static bool IsHtml(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }
            int open = content.IndexOf('<');
            return open >= 0 && content.IndexOf('>', open) > open;
        }
    }
}

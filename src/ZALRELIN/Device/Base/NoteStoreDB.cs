using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// NoteStore.sqlite of the Notes app (iOS 9 and later), a Core Data store: accounts, folders,
    /// notes, attachments, their media and preview images are rows of ZICCLOUDSYNCINGOBJECT told
    /// apart by entity (Z_ENT), and every note's text is a compressed body in ZICNOTEDATA. The
    /// accounts are given as top folders (the local account, identifier "LocalAccount", as the
    /// local notes folder); a folder's parent is its parent folder or else its account. Ids are
    /// the rows' primary keys (Z_PK), shared by all entities. Columns that moved between system
    /// versions are looked up by name.
    /// </summary>
    public class NoteStoreDB : SqliteStoreDB, INotesDB
    {
        private const string Objects = "ZICCLOUDSYNCINGOBJECT";
        private const string NoteData = "ZICNOTEDATA";
        private const string RootEntity = "ICCloudSyncingObject";
        private const string AccountEntity = "ICAccount";
        private const string FolderEntity = "ICFolder";
        private const string NoteEntity = "ICNote";
        private const string AttachmentEntity = "ICAttachment";
        private const string MediaEntity = "ICMedia";
        private const string PreviewEntity = "ICAttachmentPreviewImage";
        private const string NoteDataEntity = "ICNoteData";
        private const string LocalAccountId = "LocalAccount";
        private const string DefaultFolderPrefix = "DefaultFolder";
        private const int TrashFolderType = 1;

        private readonly Version version;

        /// <summary>
        /// The store at <paramref name="dbPath"/>. A writable store that is not there yet is made
        /// with the tables and entities this class uses, and no rows.
        /// </summary>
        public NoteStoreDB(string dbPath, Version version, bool writable)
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

        /// <summary>The largest primary key of the store's objects.</summary>
        public int GetMaxPK()
        {
            return (int)MaxOf(Objects, "Z_PK");
        }

        /// <summary>
        /// The accounts (as top folders) and the folders not marked for deletion, in key order.
        /// </summary>
        public IEnumerable<BaseIOSNoteFolderRecord> GetFolders()
        {
            List<BaseIOSNoteFolderRecord> list = new List<BaseIOSNoteFolderRecord>();
            string accountName = FirstColumn(Objects, "ZNAME");
            string sql = "SELECT Z_PK, " + Select(null, accountName) + ", ZIDENTIFIER FROM " + Objects
                + " WHERE Z_ENT = @ent" + NotDeleted(null) + " ORDER BY Z_PK";
            using (SQLiteDataReader reader = Db.ExecuteReader(sql, new SQLiteParameter("@ent", EntityId(AccountEntity))))
            {
                while (reader.Read())
                {
                    BaseIOSNoteFolderRecord record = new BaseIOSNoteFolderRecord();
                    record.id = reader.GetInt32(0);
                    record.title = Text(reader, 1);
                    record.syncId = Text(reader, 2);
                    record.parentId = 0;
                    record.kind = MediaFolderKind.Custom;
                    record.category = string.Equals(record.syncId, LocalAccountId, StringComparison.Ordinal)
                        ? MediaFolderCategory.LocalNotesFolder : MediaFolderCategory.Normal;
                    list.Add(record);
                }
            }

            string parent = FirstColumn(Objects, "ZPARENT");
            string account = FolderAccountColumn();
            string folderType = FirstColumn(Objects, "ZFOLDERTYPE");
            sql = "SELECT Z_PK, " + Select(null, FolderTitleColumn()) + ", ZIDENTIFIER, " + Select(null, parent) + ", "
                + Select(null, account) + ", " + Select(null, folderType) + " FROM " + Objects
                + " WHERE Z_ENT = @ent" + NotDeleted(null) + " ORDER BY Z_PK";
            using (SQLiteDataReader reader = Db.ExecuteReader(sql, new SQLiteParameter("@ent", EntityId(FolderEntity))))
            {
                while (reader.Read())
                {
                    BaseIOSNoteFolderRecord record = new BaseIOSNoteFolderRecord();
                    record.id = reader.GetInt32(0);
                    record.title = Text(reader, 1);
                    record.syncId = Text(reader, 2);
                    record.parentId = Int(reader, 3) != 0 ? Int(reader, 3) : Int(reader, 4);
                    record.kind = MediaFolderKind.Normal;
                    record.category = Int(reader, 5) == TrashFolderType ? MediaFolderCategory.RecentlyDeleted : MediaFolderCategory.Normal;
                    list.Add(record);
                }
            }
            return list;
        }

        /// <summary>The notes of the folder not marked for deletion, with their text.</summary>
        public IEnumerable<BaseNoteRecord> GetItems(BaseNoteFolder<BaseIOSNoteFolderRecord> folder)
        {
            List<BaseNoteRecord> list = new List<BaseNoteRecord>();
            string dataJoin = NoteDataJoin("n", "d");
            string sql = "SELECT n.Z_PK, n." + FirstColumn(Objects, "ZFOLDER") + ", " + Select("n", NoteTitleColumn()) + ", "
                + Select("n", FirstColumn(Objects, "ZSNIPPET")) + ", " + Select("n", NoteCreatedColumn()) + ", "
                + Select("n", NoteModifiedColumn()) + ", n.ZIDENTIFIER, " + (dataJoin == null ? "NULL" : "d.ZDATA")
                + " FROM " + Objects + " n" + (dataJoin == null ? string.Empty : " LEFT JOIN " + NoteData + " d ON " + dataJoin)
                + " WHERE n.Z_ENT = @ent AND n." + FirstColumn(Objects, "ZFOLDER") + " = @folder" + NotDeleted("n")
                + " ORDER BY n.Z_PK";
            using (SQLiteDataReader reader = Db.ExecuteReader(sql, new SQLiteParameter("@ent", EntityId(NoteEntity)),
                new SQLiteParameter("@folder", folder.Id)))
            {
                while (reader.Read())
                {
                    BaseNoteRecord record = new BaseNoteRecord();
                    record.id = reader.GetInt32(0);
                    record.folderId = Int(reader, 1);
                    record.title = Text(reader, 2);
                    record.snippet = Text(reader, 3);
                    record.summary = record.snippet;
                    record.addedTime = Date2001(reader, 4);
                    record.modifiedTime = Date2001(reader, 5);
                    record.syncId = Text(reader, 6);
                    record.content = reader.IsDBNull(7) ? null : NoteStoreBody.GetText((byte[])reader.GetValue(7));
                    record.mimeType = "text/plain";
                    list.Add(record);
                }
            }
            return list;
        }

        /// <summary>
        /// The attachments of the note. One with a media file has the path
        /// "Media/&lt;media identifier&gt;/&lt;file name&gt;" under the notes group container.
        /// </summary>
        public IEnumerable<BaseIOSNoteAttachmentRecord> GetAttachments(BaseNoteItem<BaseNoteRecord> note)
        {
            List<BaseIOSNoteAttachmentRecord> list = new List<BaseIOSNoteAttachmentRecord>();
            string media = FirstColumn(Objects, "ZMEDIA");
            string sql = "SELECT a.Z_PK, " + Select("a", FirstColumn(Objects, "ZPARENTATTACHMENT")) + ", a.ZIDENTIFIER, "
                + (media == null ? "NULL, NULL" : "m.ZIDENTIFIER, " + Select("m", FirstColumn(Objects, "ZFILENAME"))) + ", "
                + Select("a", FirstColumn(Objects, "ZFILESIZE")) + ", " + Select("a", FirstColumn(Objects, "ZTYPEUTI"))
                + " FROM " + Objects + " a" + (media == null ? string.Empty : " LEFT JOIN " + Objects + " m ON m.Z_PK = a." + media)
                + " WHERE a.Z_ENT = @ent AND a." + FirstColumn(Objects, "ZNOTE") + " = @note" + NotDeleted("a")
                + " ORDER BY a.Z_PK";
            using (SQLiteDataReader reader = Db.ExecuteReader(sql, new SQLiteParameter("@ent", EntityId(AttachmentEntity)),
                new SQLiteParameter("@note", note.Id)))
            {
                while (reader.Read())
                {
                    BaseIOSNoteAttachmentRecord record = new BaseIOSNoteAttachmentRecord();
                    record.id = reader.GetInt32(0);
                    record.noteId = note.Id;
                    record.parentId = Int(reader, 1);
                    record.uid = Text(reader, 2);
                    record.folder = Text(reader, 3);
                    record.FileName = Text(reader, 4);
                    if (!string.IsNullOrEmpty(record.folder) && !string.IsNullOrEmpty(record.FileName))
                    {
                        record.Path = UnixPath.Combine("Media", record.folder, record.FileName);
                    }
                    record.Extension = UnixPath.GetExtensionWithoutDot(record.FileName ?? string.Empty);
                    record.MimeType = MimeTypes.MimeTypeByExtension(record.Extension);
                    record.Size = Long(reader, 5);
                    list.Add(record);
                }
            }
            return list;
        }

        /// <summary>The preview images of the attachment; thumbname is the file name under "Previews" without extension.</summary>
        public IEnumerable<BaseIOSNoteAttachmentThumbnailRecord> GetThumbnails(BaseIOSNoteAttachmentRecord attachment)
        {
            List<BaseIOSNoteAttachmentThumbnailRecord> list = new List<BaseIOSNoteAttachmentThumbnailRecord>();
            string owner = FirstColumn(Objects, "ZATTACHMENT");
            if (owner == null)
            {
                return list;
            }
            string sql = "SELECT Z_PK, ZIDENTIFIER, " + Select(null, FirstColumn(Objects, "ZWIDTH")) + ", "
                + Select(null, FirstColumn(Objects, "ZHEIGHT")) + " FROM " + Objects
                + " WHERE Z_ENT = @ent AND " + owner + " = @attachment" + NotDeleted(null) + " ORDER BY Z_PK";
            using (SQLiteDataReader reader = Db.ExecuteReader(sql, new SQLiteParameter("@ent", EntityId(PreviewEntity)),
                new SQLiteParameter("@attachment", attachment.id)))
            {
                while (reader.Read())
                {
                    BaseIOSNoteAttachmentThumbnailRecord record = new BaseIOSNoteAttachmentThumbnailRecord();
                    record.id = reader.GetInt32(0);
                    record.attachmentId = attachment.id;
                    record.thumbname = Text(reader, 1);
                    record.width = Int(reader, 2);
                    record.height = Int(reader, 3);
                    list.Add(record);
                }
            }
            return list;
        }

        /// <summary>
        /// Writes the folder by its state: an added folder becomes a row keyed by its id, under its
        /// parent folder or, when the parent is an account, in that account; a changed one gets
        /// its title and parent; a deleted one goes with its subfolders and their notes. Gives the
        /// rows changed.
        /// </summary>
        public int UpdateFolder(BaseNoteFolder<BaseIOSNoteFolderRecord> folder)
        {
            switch (folder.ItemState)
            {
            case DataItemState.Added:
                {
                    BeginWrite();
                    if (string.IsNullOrEmpty(folder.Record.syncId))
                    {
                        folder.Record.syncId = Guid.NewGuid().ToString().ToUpperInvariant();
                    }
                    Dictionary<string, object> values = FolderValues(folder);
                    values["Z_PK"] = folder.Id;
                    values["Z_ENT"] = EntityId(FolderEntity);
                    values["Z_OPT"] = 1;
                    values["ZIDENTIFIER"] = folder.Record.syncId;
                    values["ZMARKEDFORDELETION"] = 0;
                    values["ZFOLDERTYPE"] = 0;
                    MakeRoom(folder.Id);
                    int count = Write(Objects, values, null);
                    RaiseMaxPK(FolderEntity, folder.Id);
                    return count;
                }
            case DataItemState.Modified:
                BeginWrite();
                return Write(Objects, FolderValues(folder), "Z_PK = @id", new SQLiteParameter("@id", folder.Id));
            case DataItemState.Deleted:
                BeginWrite();
                return DeleteFolder(folder.Id);
            default:
                return 0;
            }
        }

        /// <summary>
        /// Writes the note by its state: an added note becomes a row keyed by its id in its folder,
        /// with a new body; a changed one gets its title, times and body again; a deleted one goes
        /// with its body, attachments, media and previews. The body is the title as first line
        /// followed by the content (the content alone when it starts with the title). Gives the
        /// rows changed.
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
                    Dictionary<string, object> values = NoteValues(note);
                    values["Z_PK"] = note.Id;
                    values["Z_ENT"] = EntityId(NoteEntity);
                    values["Z_OPT"] = 1;
                    values["ZIDENTIFIER"] = note.Record.syncId;
                    values["ZMARKEDFORDELETION"] = 0;
                    values[FirstColumn(Objects, "ZFOLDER") ?? "ZFOLDER"] = note.Record.folderId;
                    values[NoteCreatedColumn() ?? "ZCREATIONDATE1"] = ToDate2001(note.AddedTime);
                    MakeRoom(note.Id);
                    int count = Write(Objects, values, null);
                    RaiseMaxPK(NoteEntity, note.Id);
                    if (count > 0)
                    {
                        WriteBody(note);
                    }
                    return count;
                }
            case DataItemState.Modified:
                {
                    BeginWrite();
                    int count = Write(Objects, NoteValues(note), "Z_PK = @id", new SQLiteParameter("@id", note.Id));
                    if (count > 0)
                    {
                        WriteBody(note);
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

        /// <summary>
        /// Writes the attachment by its state: an added one becomes an attachment row of its note
        /// with a media row for its file (identifier = the attachment's media folder); a changed
        /// one gets its size; a deleted one goes with its media and previews. Gives the rows
        /// changed.
        /// </summary>
        public int UpdateAttachment(BaseIOSNoteAttachment<BaseIOSNoteAttachmentRecord> attachment)
        {
            BaseIOSNoteAttachmentRecord record = attachment.Record;
            switch (attachment.ItemState)
            {
            case DataItemState.Added:
                {
                    BeginWrite();
                    int count = 0;
                    object mediaPk = DBNull.Value;
                    string media = FirstColumn(Objects, "ZMEDIA");
                    if (media != null && !string.IsNullOrEmpty(record.FileName))
                    {
                        long pk = Math.Max(MaxOf(Objects, "Z_PK"), record.id) + 1;
                        Dictionary<string, object> mediaValues = new Dictionary<string, object>();
                        mediaValues["Z_PK"] = pk;
                        mediaValues["Z_ENT"] = EntityId(MediaEntity);
                        mediaValues["Z_OPT"] = 1;
                        mediaValues["ZIDENTIFIER"] = string.IsNullOrEmpty(record.folder) ? Guid.NewGuid().ToString().ToUpperInvariant() : record.folder;
                        mediaValues["ZFILENAME"] = record.FileName;
                        mediaValues["ZMARKEDFORDELETION"] = 0;
                        count += Write(Objects, mediaValues, null);
                        RaiseMaxPK(MediaEntity, pk);
                        mediaPk = pk;
                    }
                    if (string.IsNullOrEmpty(record.uid))
                    {
                        record.uid = Guid.NewGuid().ToString().ToUpperInvariant();
                    }
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    values["Z_PK"] = record.id;
                    values["Z_ENT"] = EntityId(AttachmentEntity);
                    values["Z_OPT"] = 1;
                    values["ZIDENTIFIER"] = record.uid;
                    values["ZMARKEDFORDELETION"] = 0;
                    values[FirstColumn(Objects, "ZNOTE") ?? "ZNOTE"] = record.noteId;
                    values["ZPARENTATTACHMENT"] = record.parentId == 0 ? (object)DBNull.Value : record.parentId;
                    values["ZFILESIZE"] = record.Size;
                    values["ZTYPEUTI"] = MimeTypes.UTIByExtension(record.Extension);
                    if (media != null)
                    {
                        values[media] = mediaPk;
                    }
                    MakeRoom(record.id);
                    count += Write(Objects, values, null);
                    RaiseMaxPK(AttachmentEntity, record.id);
                    return count;
                }
            case DataItemState.Modified:
                {
                    BeginWrite();
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    values["ZFILESIZE"] = record.Size;
                    int count = Write(Objects, values, "Z_PK = @id", new SQLiteParameter("@id", record.id));
                    return count > 0 ? count : (RowExists(record.id) ? 1 : 0);
                }
            case DataItemState.Deleted:
                BeginWrite();
                return DeleteAttachment(record.id);
            default:
                return 0;
            }
        }

        /// <summary>
        /// Deletes every note with its body, attachments, media and previews, and the folders but
        /// the accounts' default folders and the system ones (such as the trash). Gives the rows
        /// deleted.
        /// </summary>
        public int ClearAll()
        {
            BeginWrite();
            int count = 0;
            foreach (long note in Db.ExecuteList<long>("SELECT Z_PK FROM " + Objects + " WHERE Z_ENT = @ent",
                new SQLiteParameter("@ent", EntityId(NoteEntity))))
            {
                count += DeleteNote(note);
            }
            string folderType = FirstColumn(Objects, "ZFOLDERTYPE");
            string sql = "SELECT Z_PK FROM " + Objects + " WHERE Z_ENT = @ent AND ifnull(ZIDENTIFIER, '') NOT LIKE @default"
                + (folderType == null ? string.Empty : " AND ifnull(" + folderType + ", 0) = 0");
            foreach (long folder in Db.ExecuteList<long>(sql, new SQLiteParameter("@ent", EntityId(FolderEntity)),
                new SQLiteParameter("@default", DefaultFolderPrefix + "%")))
            {
                count += Db.ExecuteNonQuery("DELETE FROM " + Objects + " WHERE Z_PK = @id", new SQLiteParameter("@id", folder));
            }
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
            Db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Objects + " (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, "
                + "ZIDENTIFIER VARCHAR, ZMARKEDFORDELETION INTEGER, ZNAME VARCHAR, ZOWNER INTEGER, ZPARENT INTEGER, ZTITLE2 VARCHAR, "
                + "ZFOLDERTYPE INTEGER, ZFOLDER INTEGER, ZNOTEDATA INTEGER, ZTITLE1 VARCHAR, ZSNIPPET VARCHAR, ZCREATIONDATE1 TIMESTAMP, "
                + "ZMODIFICATIONDATE1 TIMESTAMP, ZNOTE INTEGER, ZMEDIA INTEGER, ZPARENTATTACHMENT INTEGER, ZTYPEUTI VARCHAR, "
                + "ZFILESIZE INTEGER, ZFILENAME VARCHAR, ZATTACHMENT INTEGER, ZWIDTH INTEGER, ZHEIGHT INTEGER)");
            Db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + NoteData + " (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZDATA BLOB)");
            string[] entities = { RootEntity, AccountEntity, FolderEntity, NoteEntity, AttachmentEntity, MediaEntity, PreviewEntity, NoteDataEntity };
            for (int i = 0; i < entities.Length; i++)
            {
                int super = i == 0 || entities[i] == NoteDataEntity ? 0 : 1;
                Db.ExecuteNonQuery("INSERT OR IGNORE INTO Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES (@ent, @name, @super, 0)",
                    new SQLiteParameter("@ent", i + 1), new SQLiteParameter("@name", entities[i]), new SQLiteParameter("@super", super));
            }
            Commit();
            ResetSchema();
        }

        private Dictionary<string, object> FolderValues(BaseNoteFolder<BaseIOSNoteFolderRecord> folder)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values[FolderTitleColumn() ?? "ZTITLE2"] = folder.Title ?? string.Empty;
            object parent = DBNull.Value;
            object account = DBNull.Value;
            if (folder.ParentId != 0)
            {
                int entity = EntityOf(folder.ParentId);
                if (entity == EntityId(AccountEntity))
                {
                    account = folder.ParentId;
                }
                else
                {
                    parent = folder.ParentId;
                    string accountColumn = FolderAccountColumn();
                    if (accountColumn != null)
                    {
                        account = Db.ExecuteScalar("SELECT " + accountColumn + " FROM " + Objects + " WHERE Z_PK = @id",
                            new SQLiteParameter("@id", folder.ParentId)) ?? DBNull.Value;
                    }
                }
            }
            values["ZPARENT"] = parent;
            values[FolderAccountColumn() ?? "ZOWNER"] = account;
            return values;
        }

        private Dictionary<string, object> NoteValues(BaseNoteItem<BaseNoteRecord> note)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            string text = BodyText(note);
            values[NoteTitleColumn() ?? "ZTITLE1"] = note.Title ?? FirstLine(text);
            values["ZSNIPPET"] = string.IsNullOrEmpty(note.Snippet) ? Snippet(text) : note.Snippet;
            values[NoteModifiedColumn() ?? "ZMODIFICATIONDATE1"] = ToDate2001(note.ModifiedTime == DateTime.MinValue ? DateTime.Now : note.ModifiedTime);
            return values;
        }

        /// <summary>Writes the body of the note again, making its ZICNOTEDATA row when it has none.</summary>
        private void WriteBody(BaseNoteItem<BaseNoteRecord> note)
        {
            if (!HasTable(NoteData))
            {
                return;
            }
            byte[] body = NoteStoreBody.Create(BodyText(note));
            string link = FirstColumn(Objects, "ZNOTEDATA");
            object dataPk = link == null ? null : Db.ExecuteScalar("SELECT " + link + " FROM " + Objects + " WHERE Z_PK = @id", new SQLiteParameter("@id", note.Id));
            if ((dataPk == null || dataPk == DBNull.Value) && HasColumn(NoteData, "ZNOTE"))
            {
                dataPk = Db.ExecuteScalar("SELECT Z_PK FROM " + NoteData + " WHERE ZNOTE = @id", new SQLiteParameter("@id", note.Id));
            }
            if (dataPk != null && dataPk != DBNull.Value)
            {
                Db.ExecuteNonQuery("UPDATE " + NoteData + " SET ZDATA = @data WHERE Z_PK = @pk",
                    new SQLiteParameter("@data", body), new SQLiteParameter("@pk", dataPk));
                return;
            }
            long pk = MaxOf(NoteData, "Z_PK") + 1;
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["Z_PK"] = pk;
            values["Z_ENT"] = EntityId(NoteDataEntity);
            values["Z_OPT"] = 1;
            values["ZNOTE"] = note.Id;
            values["ZDATA"] = body;
            Write(NoteData, values, null);
            RaiseMaxPK(NoteDataEntity, pk);
            if (link != null)
            {
                Db.ExecuteNonQuery("UPDATE " + Objects + " SET " + link + " = @pk WHERE Z_PK = @id",
                    new SQLiteParameter("@pk", pk), new SQLiteParameter("@id", note.Id));
            }
        }

        private int DeleteFolder(long id)
        {
            int count = 0;
            string parent = FirstColumn(Objects, "ZPARENT");
            if (parent != null)
            {
                foreach (long child in Db.ExecuteList<long>("SELECT Z_PK FROM " + Objects + " WHERE Z_ENT = @ent AND " + parent + " = @id",
                    new SQLiteParameter("@ent", EntityId(FolderEntity)), new SQLiteParameter("@id", id)))
                {
                    count += DeleteFolder(child);
                }
            }
            string folderColumn = FirstColumn(Objects, "ZFOLDER");
            if (folderColumn != null)
            {
                foreach (long note in Db.ExecuteList<long>("SELECT Z_PK FROM " + Objects + " WHERE Z_ENT = @ent AND " + folderColumn + " = @id",
                    new SQLiteParameter("@ent", EntityId(NoteEntity)), new SQLiteParameter("@id", id)))
                {
                    count += DeleteNote(note);
                }
            }
            count += Db.ExecuteNonQuery("DELETE FROM " + Objects + " WHERE Z_PK = @id", new SQLiteParameter("@id", id));
            return count;
        }

        private int DeleteNote(long id)
        {
            int count = 0;
            string noteColumn = FirstColumn(Objects, "ZNOTE");
            if (noteColumn != null)
            {
                foreach (long attachment in Db.ExecuteList<long>("SELECT Z_PK FROM " + Objects + " WHERE Z_ENT = @ent AND " + noteColumn + " = @id",
                    new SQLiteParameter("@ent", EntityId(AttachmentEntity)), new SQLiteParameter("@id", id)))
                {
                    count += DeleteAttachment(attachment);
                }
            }
            string link = FirstColumn(Objects, "ZNOTEDATA");
            if (link != null)
            {
                count += Db.ExecuteNonQuery("DELETE FROM " + NoteData + " WHERE Z_PK = (SELECT " + link + " FROM " + Objects + " WHERE Z_PK = @id)",
                    new SQLiteParameter("@id", id));
            }
            if (HasColumn(NoteData, "ZNOTE"))
            {
                count += Db.ExecuteNonQuery("DELETE FROM " + NoteData + " WHERE ZNOTE = @id", new SQLiteParameter("@id", id));
            }
            count += Db.ExecuteNonQuery("DELETE FROM " + Objects + " WHERE Z_PK = @id", new SQLiteParameter("@id", id));
            return count;
        }

        private int DeleteAttachment(long id)
        {
            int count = 0;
            string parent = FirstColumn(Objects, "ZPARENTATTACHMENT");
            if (parent != null)
            {
                foreach (long child in Db.ExecuteList<long>("SELECT Z_PK FROM " + Objects + " WHERE " + parent + " = @id", new SQLiteParameter("@id", id)))
                {
                    count += DeleteAttachment(child);
                }
            }
            string owner = FirstColumn(Objects, "ZATTACHMENT");
            if (owner != null)
            {
                count += Db.ExecuteNonQuery("DELETE FROM " + Objects + " WHERE Z_ENT = @ent AND " + owner + " = @id",
                    new SQLiteParameter("@ent", EntityId(PreviewEntity)), new SQLiteParameter("@id", id));
            }
            string media = FirstColumn(Objects, "ZMEDIA");
            if (media != null)
            {
                count += Db.ExecuteNonQuery("DELETE FROM " + Objects + " WHERE Z_ENT = @ent AND Z_PK = (SELECT " + media + " FROM " + Objects + " WHERE Z_PK = @id)",
                    new SQLiteParameter("@ent", EntityId(MediaEntity)), new SQLiteParameter("@id", id));
            }
            count += Db.ExecuteNonQuery("DELETE FROM " + Objects + " WHERE Z_PK = @id", new SQLiteParameter("@id", id));
            return count;
        }

        /// <summary>
        /// Frees the key an item is about to be written under when a media row made by an earlier
        /// attachment took it (media rows get keys past the largest one, which the ids handed out
        /// for new items also run into): the media row moves to a free key.
        /// </summary>
        private void MakeRoom(long pk)
        {
            int mediaEntity = EntityId(MediaEntity);
            if (mediaEntity < 0 || EntityOf(pk) != mediaEntity)
            {
                return;
            }
            long moved = MaxOf(Objects, "Z_PK") + 1;
            Db.ExecuteNonQuery("UPDATE " + Objects + " SET Z_PK = @moved WHERE Z_PK = @pk",
                new SQLiteParameter("@moved", moved), new SQLiteParameter("@pk", pk));
            string media = FirstColumn(Objects, "ZMEDIA");
            if (media != null)
            {
                Db.ExecuteNonQuery("UPDATE " + Objects + " SET " + media + " = @moved WHERE " + media + " = @pk",
                    new SQLiteParameter("@moved", moved), new SQLiteParameter("@pk", pk));
            }
            RaiseMaxPK(MediaEntity, moved);
        }

        private bool RowExists(long id)
        {
            return Db.ExecuteScalar("SELECT 1 FROM " + Objects + " WHERE Z_PK = @id", new SQLiteParameter("@id", id)) != null;
        }

        private int EntityOf(long id)
        {
            object value = Db.ExecuteScalar("SELECT Z_ENT FROM " + Objects + " WHERE Z_PK = @id", new SQLiteParameter("@id", id));
            return value == null || value == DBNull.Value ? -1 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>" AND ifnull(x.ZMARKEDFORDELETION, 0) = 0" when the store marks deleted rows.</summary>
        private string NotDeleted(string alias)
        {
            return HasColumn(Objects, "ZMARKEDFORDELETION") ? " AND ifnull(" + Select(alias, "ZMARKEDFORDELETION") + ", 0) = 0" : string.Empty;
        }

        /// <summary>The join condition of a note and its body, or null when the store keeps no bodies.</summary>
        private string NoteDataJoin(string note, string data)
        {
            if (!HasTable(NoteData))
            {
                return null;
            }
            string link = FirstColumn(Objects, "ZNOTEDATA");
            if (link != null)
            {
                return data + ".Z_PK = " + note + "." + link;
            }
            return HasColumn(NoteData, "ZNOTE") ? data + ".ZNOTE = " + note + ".Z_PK" : null;
        }

        private string FolderTitleColumn()
        {
            return FirstColumn(Objects, "ZTITLE2", "ZTITLE");
        }

        private string FolderAccountColumn()
        {
            return FirstColumn(Objects, "ZOWNER", "ZACCOUNT");
        }

        private string NoteTitleColumn()
        {
            return FirstColumn(Objects, "ZTITLE1", "ZTITLE");
        }

        private string NoteCreatedColumn()
        {
            return FirstColumn(Objects, "ZCREATIONDATE3", "ZCREATIONDATE1", "ZCREATIONDATE");
        }

        private string NoteModifiedColumn()
        {
            return FirstColumn(Objects, "ZMODIFICATIONDATE1", "ZMODIFICATIONDATE");
        }

        private static string BodyText(BaseNoteItem<BaseNoteRecord> note)
        {
            string title = note.Title ?? string.Empty;
            string content = note.Content ?? string.Empty;
            if (title.Length == 0 || content.StartsWith(title, StringComparison.Ordinal))
            {
                return content;
            }
            return content.Length == 0 ? title : title + "\n" + content;
        }

        private static string FirstLine(string text)
        {
            int end = text.IndexOf('\n');
            return end < 0 ? text : text.Substring(0, end);
        }

        /// <summary>The text after the first line, on one line, as the note list shows it.</summary>
        private static string Snippet(string text)
        {
            int end = text.IndexOf('\n');
            if (end < 0)
            {
                return string.Empty;
            }
            string rest = text.Substring(end + 1).Replace('\n', ' ').Trim();
            return rest.Length > 100 ? rest.Substring(0, 100) : rest;
        }
    }
}

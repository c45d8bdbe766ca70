/*
 * Reads attachment paths from a notes SQLite database without touching the source file. The
 * constructor copies the file to a new temp file and opens a connection on the copy. The two
 * queries on ZICCLOUDSYNCINGOBJECT produce relative paths under Media and Previews. Dispose closes
 * the connection and deletes the temp copy.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Serialization;
using System.Data;
using System.Data.SQLite;
using ZALRELIN.Common.Data;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.Protocols
{
    ///<summary>
    ///iso13 backup备忘录数据库
    ///<summary>
    ///iso13 backup Nodes Database
    ///<summary>
    [CLSCompliant(false)]
    internal class NotesDB9 : DisposableObject, IDisposable
    {
        private readonly Version dbVersion;

        private SqliteHelper? connection;

        /// <summary>
        /// 本地临时备忘录数据库
        /// </summary>
        /// <remarks>A local temporary NoteDB</remarks>
        private readonly string dbPath;
        /// <summary>
        /// dbPath是否临时文件
        /// </summary>
        private readonly bool isTempDB;

        /// <summary>
        /// NotesDB9
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="dbVersion"></param>
        public NotesDB9(IFileInfo fileInfo, Version dbVersion)
        {
            this.dbVersion = dbVersion;
            // The database is always treated as a temp copy, so Dispose always deletes dbPath.
            this.isTempDB = true;
            // GetTempFileName creates an empty file. The copy below overwrites it because
            // overwrite is true.
            this.dbPath = Path.GetTempFileName();
            fileInfo.CopyTo(new MutableFileInfo(this.dbPath), true);

            // Dates in this connection are stored as ticks, with unspecified kind.
            this.connection = new SqliteHelper(dbPath, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The connection is closed before the delete, so the copy is no longer held open
                // when it is removed.
                this.connection.Close();
                if (isTempDB)
                {
                    FileUtils.SafeDeleteFile(dbPath, 2);
                }
            }
        }

        /// <summary>
        /// Exists
        /// </summary>
        public bool Exists => File.Exists(dbPath);

        /// <summary>
        /// GetAllAttachmentFileFullNameList
        /// </summary>
        /// <returns></returns>
        public IList<string> GetAllAttachmentFileFullNameList()
        {
            var list = new List<string>();
            // Media paths come first, then preview paths. Duplicates are not removed.
            list.AddRange(this.GetMediaDirFiles());
            list.AddRange(this.GetPreviewsDirFiles());
            return list;
        }

        /// <summary>
        /// GetMediaDirFiles
        /// </summary>
        /// <returns></returns>
        private List<string> GetMediaDirFiles()
        {
            var list = new List<string>();
            // The filter drops rows whose file name is null, so column 1 can be read with
            // GetString.
            var sql = "select ZIDENTIFIER as dir, ZFILENAME as filename from ZICCLOUDSYNCINGOBJECT where filename is not null";
            using (var reader = connection.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    // A NULL ZIDENTIFIER is read as null and the row skipped.
                    var namedir = reader.IsDBNull(0) ? null : reader.GetString(0);
                    var filename = reader.GetString(1);
                    if (!string.IsNullOrEmpty(namedir) && !string.IsNullOrEmpty(filename))
                    {
                        // Example: identifier "X" and file name "a.jpg" give "Media/X/a.jpg".
                        var fullname = System.IO.UnixPath.Combine("Media", namedir, filename);
                        list.Add(fullname);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// GetPreviewsDirFiles
        /// </summary>
        /// <returns></returns>
        private List<string> GetPreviewsDirFiles()
        {
            var list = new List<string>();
            // Only rows whose ZSCALEWHENDRAWING equals 1 yield a preview path.
            var sql = "select ZIDENTIFIER as filename from ZICCLOUDSYNCINGOBJECT where ZSCALEWHENDRAWING = 1";
            using (var reader = connection.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    var filename = reader.IsDBNull(0) ? null : reader.GetString(0);
                    if (!string.IsNullOrEmpty(filename))
                    {
                        // Example: identifier "X" gives "Previews/X.png".
                        var fullname = System.IO.UnixPath.Combine("Previews", filename + ".png");
                        list.Add(fullname);
                    }
                }
            }
            return list;
        }
    }
}

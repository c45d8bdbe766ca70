/*
 * Keeps an in-memory copy of the device's iTunesCDB database for album lookups and writes it back
 * to the device. It loads by reading the device file over the connection, saving a local cache
 * copy under a per-connection directory, and parsing the bytes. If that fails, it falls back to
 * creating a database through the file accessor, controlled by the cache_reload and write_pending
 * flags. Lookups retry the load whenever no database is held. Save writes the working copy through
 * the accessor and then to the device path, and on success adopts it as the current database.
 */
namespace ZALRELIN.Device.Apple
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;

    internal class MediaDatabase
    {
        private const string path = "/iTunes_Control/iTunes/iTunesCDB";
        private const string cache_path = "iTunesCDB";
        private string cacheDirectory;
        private string newCachepath;
        /// <summary>
        /// Set by ReloadDatabase before it creates a database. While true, further reload calls do
        /// nothing, which is why callers reset it to false before retrying.
        /// </summary>
        private bool write_pending;
        private ConnectionAgent connAgent;
        private DeviceFile file;
        private PhysicalDevice device;
        private FileAccessor shell;
        /// <summary>
        /// True while a load has failed and no replacement database has been created. LoadSuccess
        /// reports its negation.
        /// </summary>
        private bool cache_reload;
        /// <summary>
        /// The database most recently written to the device by Save. ReloadDatabase and a
        /// successful Save delete it through iTunesCDB.Delete.
        /// </summary>
        private iTunesCDB database;
        /// <summary>
        /// The working copy that lookups read and Save writes. It can be null after a failed load
        /// or reload.
        /// </summary>
        private iTunesCDB pending_database;

        public MediaDatabase(PhysicalDevice device, FileAccessor shell)
        {
            this.connAgent = device.Info.Connect;
            this.file = this.connAgent.File;
            this.device = device;
            this.shell = shell;
            // Produces <persistent path>/<connection string>/media_db_cache, so each connection
            // gets its own cache folder.
            this.cacheDirectory = Path.Combine(PersistentPath.Current, Path.Combine(this.connAgent.Connect, "media_db_cache"));
            this.newCachepath = Path.Combine(this.cacheDirectory, "iTunesCDB");
            // write_pending starts false, so when the device file is missing or fails to parse,
            // the fallback creation below is allowed to run.
            bool flag = this.LoadDatabase(out this.pending_database);
            if (!flag)
            {
                this.cache_reload = true;
                bool flag1 = this.ReloadDatabase(out this.pending_database);
            }
        }

        /// <summary>
        /// Acts only when no write is pending and a reload is flagged. It then deletes the current
        /// database, creates a fresh one, and clears cache_reload when creation succeeds. The out
        /// value is null whenever nothing was created, which overwrites the caller's field. The
        /// return value is true once cache_reload is false.
        /// </summary>
        private bool ReloadDatabase(out iTunesCDB DatabaseCache)
        {
            DatabaseCache = null;
            if (!this.write_pending)
            {
                if (this.cache_reload)
                {
                    this.write_pending = true;
                    iTunesCDB.Delete(this.database);
                    DatabaseCache = iTunesCDB.Create(this.shell, this.connAgent, @"/iTunes_Control/iTunes/iTunesCDB");
                    this.cache_reload = DatabaseCache == null;
                }
            }
            return !this.cache_reload;
        }

        /// <summary>
        /// Reads the whole device file into memory, with the buffer sized from the stream length,
        /// and writes a copy to the local cache file. It then parses the buffer and succeeds only
        /// when Load returns 0. A missing file or any exception yields null and false. A parse
        /// failure still returns the created object through the out parameter.
        /// </summary>
        private bool LoadDatabase(out iTunesCDB database)
        {
            try
            {
                if (this.file.Exists(@"/iTunes_Control/iTunes/iTunesCDB"))
                {
                    using (Stream stream = this.file.OpenRead(@"/iTunes_Control/iTunes/iTunesCDB"))
                    {
                        using (MemoryStream stream2 = new MemoryStream((int) stream.Length))
                        {
                            ClsCrossBuffer.CopyBuffer(stream, stream2);
                            // Rewinds after the first copy so the cache file receives the data
                            // from its start. Length is passed with GetBuffer because that array
                            // can be longer than the data written.
                            stream2.Position = 0L;
                            Directory.CreateDirectory(this.cacheDirectory);
                            using (Stream stream3 = File.Create(this.newCachepath))
                            {
                                ClsCrossBuffer.CopyBuffer(stream2, stream3);
                            }
                            database = iTunesCDB.Create();
                            return (database.Load(stream2.GetBuffer(), (int)stream2.Length, iTunesCDBInitMode.Init, 1) == 0L);
                        }
                    }
                }
                database = null;
            }
            catch (Exception exception)
            {
                database = null;
                Logger.Error(exception);
            }
            return false;
        }

        /// <summary>
        /// Returns the text after the last ':' or, if there is none, after the last '/'. For
        /// example, "Lib/Pop:Hits" gives "Hits". The result is empty when the album has a zero
        /// creation_date, when there is no separator, when the separator is first (":Hits"), or
        /// when it is the last character ("Pop:").
        /// </summary>
        public string GetAlbumName(long storeAlbumId)
        {
            string str = string.Empty;
            iTunesCDBAlbum iTunesCDBAlbumId = GetiTunesCDBAlbum(storeAlbumId);
            if (iTunesCDBAlbumId.creation_date != 0L)
            {
                int index = iTunesCDBAlbumId.name.LastIndexOf(':');
                if (index < 0)
                {
                    index = iTunesCDBAlbumId.name.LastIndexOf('/');
                }
                if (index > 0)
                {
                    if (index < (iTunesCDBAlbumId.name.Length - 1))
                    {
                        str = iTunesCDBAlbumId.name.Substring(index + 1);
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Returns the initialized empty struct when no database can be obtained or the lookup
        /// throws. write_pending is cleared first so the reload is not blocked by an earlier
        /// attempt.
        /// </summary>
        public iTunesCDBAlbum GetiTunesCDBAlbum(long storeAlbumId)
        {
            iTunesCDBAlbum deviceMedia = new iTunesCDBAlbum();
            StructHelper.Initialize(ref deviceMedia);
            try
            {
                if (this.pending_database == null)
                {
                    bool loaded = this.LoadDatabase(out this.pending_database);
                    if (!loaded)
                    {
                        this.cache_reload = true;
                        this.write_pending = false;
                        bool reloaded = this.ReloadDatabase(out this.pending_database);
                    }
                }
                if (this.pending_database != null)
                {
                    deviceMedia = iTunesCDB.FindAlbum(this.pending_database, storeAlbumId);
                }
            }
            catch (Exception exception)
            {
                string message = "Error.MinorDatabaseFileIO";
                Logger.Error(message, exception);
            }
            return  deviceMedia;
        }

        /// <summary>
        /// Loads on demand like GetiTunesCDBAlbum but has no catch of its own, so exceptions from
        /// FindAll reach the caller. The ids are added only when the reported count is positive and
        /// the array is non-null.
        /// </summary>
        public List<long> GetiTunesCDBAlbumIds(long storeAlbumId)
        {
            List<long> list = new List<long>();
            int albumCount = 0;
            if (this.pending_database == null)
            {
                if (!this.LoadDatabase(out this.pending_database))
                {
                    this.cache_reload = true;
                    this.write_pending = false;
                    this.ReloadDatabase(out this.pending_database);
                }
            }
            if (this.pending_database != null)
            {
                long[] iTunesCDBAlbumIds = null;
                iTunesCDB.FindAll(storeAlbumId, this.pending_database, out iTunesCDBAlbumIds, out albumCount);
                if ((albumCount > 0) && (iTunesCDBAlbumIds != null))
                {
                    list.AddRange(iTunesCDBAlbumIds);
                }
            }
            return list;
        }

        /// <summary>
        /// Runs inside the device's non-reentrance bracket, which the finally block always closes.
        /// The working copy is first saved through the file accessor. On failure it is discarded,
        /// rebuilt through ReloadDatabase and saved again, and Save gives up if either step fails.
        /// It is then written to the device path, and only a successful write makes it the current
        /// database. Exceptions are logged, not rethrown.
        /// </summary>
        public void Save()
        {
            this.device.BeginAssertingNonReentrance();
            try
            {
                if ((this.pending_database == null) && !this.LoadDatabase(out this.pending_database))
                {
                    this.cache_reload = true;
                    this.write_pending = false;
                    bool reloaded = this.ReloadDatabase(out this.pending_database);
                }
                if (this.pending_database != null)
                {
                    if (!iTunesCDB.Save(this.pending_database, this.shell))
                    {
                        // Clears the reference when both fields hold the same object, so the field
                        // does not keep the deleted object and ReloadDatabase does not delete it a
                        // second time.
                        if (object.ReferenceEquals(this.database, this.pending_database))
                        {
                            this.database = null;
                        }
                        iTunesCDB.Delete(this.pending_database);
                        this.pending_database = null;
                        this.cache_reload = true;
                        this.write_pending = false;
                        if (!this.ReloadDatabase(out this.pending_database) || !iTunesCDB.Save(this.pending_database, this.shell))
                        {
                            return;
                        }
                    }
                    bool flag3;
                    using (Stream stream = this.file.CreateWrite(@"/iTunes_Control/iTunes/iTunesCDB"))
                    {
                        flag3 = iTunesCDB.Save(this.pending_database, this.connAgent.Connect, this.connAgent.DevicePath, stream);
                    }
                    if (!flag3)
                    {
                        return;
                    }
                    // Deletes the previous database only when it is a different object, so the one
                    // being adopted is never deleted.
                    if (!object.ReferenceEquals(this.database, this.pending_database))
                    {
                        iTunesCDB.Delete(this.database);
                    }
                    this.database = this.pending_database;
                }
                return;
            }
            catch (Exception exception)
            {
                string message = "Error.MinorDatabaseFileIO";
                Logger.Error(message, exception);
                return;
            }
            finally
            {
                this.device.EndAssertingNonReentrance();
            }
        }

        public bool LoadSuccess
        {
            get
            {
                return  !this.cache_reload;
            }
        }
    }
}

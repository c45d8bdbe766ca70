/*
 * Mirrors a portable player's media databases into a local per-device temp folder, edits them in
 * memory, and writes them back to the device. The constructor and Refresh copy the device's track
 * database, the shuffle database when the product type contains "shuffle", and the artwork files
 * into temp. They then parse the track database into m_itunesCDB and rebuild the cached track list
 * and playlist list from it. Public edit methods bracket their work with SuspendSync and
 * PerformSync and queue an Operation or UploadOperation holding the caller's progress. When the
 * nesting counter drops back to zero, PerformSync writes queued upload streams to the device,
 * regenerates the temp databases, copies them to the device and completes every queued progress.
 * The artwork object is created only in Refresh, so artwork reads and writes depend on at least
 * one successful Refresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Syromex.Multimedia.Interfaces;
using Syromex.Multimedia.MediaInfo;
using Syromex.Multimedia.MetaTags;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.COM;
using ZALRELIN.Device.IOS.Utility;
using ZALRELIN.Device.IOS.DeviceManager;
using ZALRELIN.Device.IOS.SmartPhone;


namespace ZALRELIN.Device.IOS.iPod
{
    public class MediaDB : IMediaDB, IBatchDB, IDisposable
    {
        /// <summary>
        /// Root folder on the device under which GetiTunesStoragePath creates a randomly named
        /// subfolder for each uploaded file.
        /// </summary>
        private const string PATH_MEDIA = "/iPod_Control/Music/";
        /// <summary>
        /// Fallback track database path, used by the constructor when the device has no file at
        /// m_strDevitunescdbPath.
        /// </summary>
        private const string m_strDevitunesDBPath = "iPod_Control/iTunes/iTunesDB";
        private const string m_strDevitunescdbPath = "iPod_Control/iTunes/iTunesCDB";
        private const string m_strDeviiTnunesSDPath = "iPod_Control/iTunes/iTunesSD";
        private const string m_striTunesDBPath = "iTunesDB";
        /// <summary>
        /// Relative artwork folder; it is combined with the device path for the device copy and
        /// with the local temp folder for the local mirror.
        /// </summary>
        private const string m_strDeviContralArtWorkPath = @"iPod_Control/Artwork/";
        private const string m_strDeviArtWorkDBPath = "iPod_Control/Artwork/ArtworkDB";
        /// <summary>
        /// Milliseconds compared against the difference of Environment.TickCount values in Refresh;
        /// a non-forced refresh within this window of the previous one is skipped.
        /// </summary>
        private const int REFRESH_PERIOD = 500;
        private IFileSystem m_fileSystem;
        private iTunesCDB m_itunesCDB;
        private iTunesSD m_iTunesSD;
        private string device_name_;
        private string m_strUID;
        /// <summary>
        /// Set to 1 when the device has the m_strDevitunescdbPath file and 0 when the constructor
        /// falls back to m_strDevitunesDBPath; ParseCDB passes it to Parse.
        /// </summary>
        private int m_ncdbOK = 0;
        /// <summary>
        /// Environment.TickCount of the last Refresh, whether that Refresh was skipped or
        /// completed.
        /// </summary>
        private int m_ntickTimeDB = 0;
        /// <summary>
        /// Local temp copy of the track database; ParseCDB reads it and CreateNewiTunesDB rewrites
        /// it.
        /// </summary>
        private string m_strTempiTunesDB;
        private string m_strTempiTunesSD;
        /// <summary>
        /// Holds the device ArtworkDB file path (built from m_strDeviArtWorkDBPath in the
        /// constructor); every check of whether artwork exists on the device goes through this
        /// field.
        /// </summary>
        private string m_strDeviTunesDB;
        /// <summary>
        /// Device artwork folder; StoreArtWorkData reads artwork files from it and StoreMetaData
        /// writes them back into it.
        /// </summary>
        private string m_strDeviArtWorkDB;
        /// <summary>
        /// Local mirror of the device artwork folder; the constructor recreates it empty for each
        /// instance.
        /// </summary>
        private string m_strDeviArtWorkPath;
        private string m_strTempArtWorkDBXMLPath;
        private string m_strTempArtWorkDBPath;
        private string m_strTempiTunesDBXMLPath;
        /// <summary>
        /// Device path of the track database that is read and written back; it points to either the
        /// CDB file or the fallback file, as chosen in the constructor.
        /// </summary>
        private string m_strDeviTunesCDB;
        private string m_strDeviTunesSD;
        private string m_strDeviPath;
        /// <summary>
        /// Parsed artwork database; it is assigned only in Refresh and stays null until Refresh
        /// reaches the artwork step.
        /// </summary>
        private IArtWork m_ArtWork;
        /// <summary>
        /// Names of artwork files copied from the device (file names exactly 13 characters long).
        /// Artwork adds and deletes are attempted only when this array has more than one entry.
        /// </summary>
        private string[] correlationIDs = null;
        /// <summary>
        /// Makes Refresh call LoadCorrelationIDs until it first returns true, and never again for
        /// this instance.
        /// </summary>
        private bool m_bCorrelationIDsLoaded = false;
        private string m_strParsediTunesDBXml;
        /// <summary>
        /// Track count reported by the parsed database at the last rebuild of m_iPodMediaList.
        /// </summary>
        private int m_ntrackCount = 0;
        private long m_ltotalSize = 0;
        /// <summary>
        /// 媒体出于同步状态 =  0 不处于 != 0处于
        /// </summary>
        private int sync_level = 0;
        /// <summary>
        /// In-memory track list rebuilt from m_itunesCDB by Clear_devi_media. Uploads, deletes and
        /// clears update it directly so that queries see pending changes before they are written.
        /// </summary>
        private List<iPodMedia> m_iPodMediaList = new List<iPodMedia>();
        private List<iPodPlayListInfo> m_playListInfoList = new List<iPodPlayListInfo>();
        /// <summary>
        /// Clear appends one dictionary to this array for each track it deletes.
        /// </summary>
        private NSArray m_operations;
        private bool m_bisshuffle = false;
        /// <summary>
        /// Copied from the device's m_nHashType; a value of 1 makes CreateNewiTunesDB write with
        /// m_strHashInfo and post-process the file with CreateHash58iTunesDB.
        /// </summary>
        private int nOldSupportHashType = 0;
        /// <summary>
        /// Taken from the device FamilyId. It is passed to the add helpers, and Refresh loads or
        /// creates artwork only when it lies outside 128..133.
        /// </summary>
        private int nHashType = 0;
        /// <summary>
        /// Next addorder value; it equals the track count after a rebuild and grows by one for each
        /// upload.
        /// </summary>
        private int m_nNumberInserted = 0;
        /// <summary>
        /// Cleared at the start of CopyDevMangeerFileToTmp and set again at its end, even when
        /// copying failed. Refresh and ReadArtwork refuse to run while it is false.
        /// </summary>
        private bool m_bInitiTunesDBXmlOK = false;
        /// <summary>
        /// Gates the artwork copy-back in StoreMetaData. Refresh sets it from the artwork parse
        /// result, EditMedia clears it for the length of its flush, and shuffle flushes clear it.
        /// </summary>
        private bool m_bArtworkInit = true;
        /// <summary>
        /// Pending non-upload edits whose progress objects PerformSync completes after the
        /// databases are copied to the device.
        /// </summary>
        private List<Operation> operations = new List<Operation>();
        /// <summary>
        /// Pending uploads; each one holds the source stream that PerformSync copies to the device
        /// path assigned during UploadMedia.
        /// </summary>
        private List<UploadOperation> uploadOperations = new List<UploadOperation>();
        /// <summary>
        /// Lower-cased device firewire id, used as the key when the hashed write path in
        /// CreateNewiTunesDB is taken.
        /// </summary>
        private string m_strHashInfo = string.Empty;

        public MediaDB(iPodDevice device)
        {
            // The device supplies the file system, the paths, both hash settings, the identifiers
            // and the product type that decides shuffle handling, so nothing else can be set up
            // without it.
            if (device == null)
            {
                throw new ArgumentNullException("iPodDevice  must not be null ");
            }
            m_operations = new NSArray();
            m_fileSystem = device.FileSystem;
            m_strDeviPath = device.DevicePath;
            nHashType = device.FamilyId;
            m_strHashInfo = device._firewireId.ToLower();
            m_strUID = device.UDID;
            device_name_ = device.ProductType;
            m_bisshuffle = false;
            nOldSupportHashType = device.m_nHashType;
            correlationIDs = null;
            // Each device gets its own temp folder named after its UDID, so two connected devices
            // do not overwrite each other's database copies.
            string m_devicerealPath = Path.Combine(IOSConfig.LocalTempPath, device.UDID + "/Media/");
            if (!Directory.Exists(m_devicerealPath))
            {
                Directory.CreateDirectory(m_devicerealPath);
            }
            m_ncdbOK = 0;
            // The device CDB file is preferred; when it is missing, the plain track database path
            // is used and m_ncdbOK stays 0, which changes how ParseCDB asks the parser to read the
            // bytes.
            m_strDeviTunesCDB = Path.Combine(device.DevicePath, m_strDevitunescdbPath);
            if (!System.IO.File.Exists(m_strDeviTunesCDB))
            {
                m_strDeviTunesCDB = Path.Combine(device.DevicePath, m_strDevitunesDBPath);
                m_ncdbOK = 0;
            }
            else
            {
                m_ncdbOK = 1;
            }
            m_strDeviTunesSD = Path.Combine(device.DevicePath, m_strDeviiTnunesSDPath);
            m_strTempiTunesSD = Path.Combine(m_devicerealPath, "iTunesSD_tmp");
            // Stale temp copies from an earlier session are deleted first, so a failed copy later
            // cannot leave an old database to be parsed as if it were current.
            if (File.Exists(m_strTempiTunesSD))
            {
                File.Delete(m_strTempiTunesSD);
            }
            m_strDeviTunesDB = Path.Combine(device.DevicePath, m_strDeviArtWorkDBPath);
            m_strDeviArtWorkDB = Path.Combine(device.DevicePath, m_strDeviContralArtWorkPath);
            m_strDeviArtWorkPath = Path.Combine(m_devicerealPath, m_strDeviContralArtWorkPath);
            // The local artwork mirror is wiped and recreated so it holds only files copied in
            // this session; any failure here is swallowed and construction continues.
            try
            {
                if (Directory.Exists(m_strDeviArtWorkPath))
                {
                    Directory.Delete(m_strDeviArtWorkPath, true);
                }
                DirectoryInfo arworkdir = Directory.CreateDirectory(m_strDeviArtWorkPath);
            }
            catch (Exception)
            {

            }
            m_strTempiTunesDBXMLPath = Path.Combine(m_devicerealPath, "iTunesDB_download.xml");
            m_strTempArtWorkDBXMLPath = Path.Combine(m_devicerealPath, "ArtworkDB_download.xml");

            m_strTempArtWorkDBPath = Path.Combine(m_devicerealPath, "ArtworkDB_tmp");
            if (File.Exists(m_strTempArtWorkDBPath))
            {
                File.Delete(m_strTempArtWorkDBPath);
            }

            m_strTempiTunesDB = Path.Combine(m_devicerealPath, "iTunesDB_tmp");
            if (File.Exists(m_strTempiTunesDB))
            {
                File.Delete(m_strTempiTunesDB);
            }

            // Shuffle handling is chosen by a case-insensitive substring match on the product
            // type; for example, a product type containing "Shuffle" enables the iTunesSD copy,
            // parse and write steps.
            string strImproDeviceName = device_name_.ToLower();
            if (strImproDeviceName.Contains("shuffle"))
            {
                m_bisshuffle = true;
            }

            // Copies the device databases into temp before anything is parsed. The return value is
            // not checked; the FileExists test on the temp copy below decides whether parsing
            // happens.
            bool bRetCopyfile = CopyDevMangeerFileToTmp();
            Loger.WriteLine("after CopyDevMangeerFileToTmp", LogerLevel.Error);

            m_iPodMediaList = new List<iPodMedia>();
            m_iPodMediaList.Clear();

            m_playListInfoList = new List<iPodPlayListInfo>();
            m_playListInfoList.Clear();

            m_strParsediTunesDBXml = string.Empty;
            // This call already parses the temp database into m_itunesCDB and reads the debug XML;
            // the ParseCDB call below replaces m_itunesCDB with a second parse of the same file.
            ParseInfoPlistFile(out m_strParsediTunesDBXml);
            m_itunesCDB = null;
            bool bOK = true;
            if (m_fileSystem.FileExists(m_strTempiTunesDB))
            {
                bOK = ParseCDB(out m_itunesCDB);
            }
            else
            {
                Loger.WriteLine("m_strDeviTunesDB not exsit", LogerLevel.Error);
                bOK = false;
            }

            // The track and playlist caches are filled only from a successful parse; on failure
            // they stay empty and m_itunesCDB may hold an unparsed object.
            if (bOK)
            {
                Clear_devi_media();
                LoadPlayListInfo();
            }
            else
            {
                Loger.WriteLine("cdbOK false", LogerLevel.Error);
            }
            // The shuffle database is parsed from the temp copy, although the existence check is
            // made on the device path.
            if (m_bisshuffle)
            {
                m_iTunesSD = null;
                Loger.WriteLine("iTunesSD start", LogerLevel.Error);
                if (m_fileSystem.FileExists(m_strDeviTunesSD))
                {
                    Loger.WriteLine("Find iTunesSD", LogerLevel.Error);
                    bool bRetParsesD = ParseSD(out m_iTunesSD);
                    Loger.WriteLine("End ParseSD", LogerLevel.Error);

                }
                else
                {
                    Loger.WriteLine("m_strDeviTunesSD not exsit", LogerLevel.Error);
                }

            }
            Loger.WriteLine("Media is complete", LogerLevel.Error);

        }

        /// <summary>
        /// True while any edit or upload is queued. PerformSync writes only when this is true, and
        /// Refresh refuses to reload while it is true so that pending in-memory edits are not
        /// discarded.
        /// </summary>
        public bool HasOperation
        {
            get
            {
                return operations.Count > 0 || uploadOperations.Count > 0;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Batching | MobileSyncSupports.Clear;
            }
        }

        /// <summary>
        /// Copies the temp files back to the device: the track database first, then the iTunesSD
        /// file for shuffle devices, then the artwork files and artwork database when
        /// m_bArtworkInit is set on a non-shuffle device. Each result is ANDed into bExport, so one
        /// failed copy makes the whole result false while later copies still run; an exception
        /// makes it false.
        /// </summary>
        private bool StoreMetaData()
        {
            bool bExport = false;
            try
            {
                bExport = CopyFromFileToNewPath(m_strTempiTunesDB, m_strDeviTunesCDB);

                if (m_bisshuffle)
                {
                    bExport &= CopyFromFileToNewPath(m_strTempiTunesSD, m_strDeviTunesSD);
                }
                if (m_bArtworkInit && !m_bisshuffle)
                {
                    if (m_fileSystem.DirectoryExists(m_strDeviArtWorkPath))
                    {
                        if (!m_fileSystem.DirectoryExists(m_strDeviArtWorkDB))
                        {
                            m_fileSystem.CreateDirectory(m_strDeviArtWorkDB);
                        }
                        // Every file in the local artwork mirror is copied by its bare name into
                        // the device artwork folder, which is created first if absent.
                        string[] strarrayOK = m_fileSystem.GetFiles(m_strDeviArtWorkPath);
                        foreach (string fileName in strarrayOK)
                        {
                            System.IO.FileInfo file = new System.IO.FileInfo(fileName);
                            string strDevPath = Path.Combine(m_strDeviArtWorkDB, file.Name);
                            bExport &= CopyFromFileToNewPath(fileName, strDevPath);
                        }
                    }
                    // The temp artwork database is written to m_strDeviTunesDB, which holds the
                    // device ArtworkDB path.
                    bExport &= CopyFromFileToNewPath(m_strTempArtWorkDBPath, m_strDeviTunesDB);
                }
            }
            catch (Exception)
            {
                bExport = false;
            }
            return bExport;
        }

        /// <summary>
        /// On the first successful load (the array is null or has fewer than 2 entries), the array
        /// is replaced with the IDs ArtworkHelper reports as in use. Later loads keep the array's
        /// length and positions and blank out each entry that no in-use ID prefixes. For example,
        /// stored {"A1","B2","C3"} with in-use {"A","C"} becomes {"A1","","C3"}. The method returns
        /// false only when no artwork database has been parsed.
        /// </summary>
        private bool LoadCorrelationIDs()
        {
            if (m_ArtWork == null)
            {
                return false;
            }

            string[] inusecorrelationIDs;
            bool bok = ArtworkHelper.GetCorrelationIDCount(m_ArtWork, out inusecorrelationIDs);
            int i = 0;
            if (correlationIDs == null || correlationIDs.Length < 2)
            {
                correlationIDs = new string[inusecorrelationIDs.Length];
                foreach (string correlationID in inusecorrelationIDs)
                {
                    correlationIDs[i] = correlationID;
                    i++;
                }
                return true;
            }
            i = 0;
            foreach (string correlationID in correlationIDs)
            {
                bool bInuse = IsCorrelationIDInUse(correlationID, inusecorrelationIDs);
                if (!bInuse)
                {
                    correlationIDs[i] = string.Empty;
                }
                i++;
            }
            return true;
        }

        /// <summary>
        /// An entry counts as in use when it starts with any non-empty in-use ID; an empty name, or
        /// an empty in-use list, gives false.
        /// </summary>
        private bool IsCorrelationIDInUse(string name, string[] inusecorrelationIDs)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            if (inusecorrelationIDs.Length <= 0)
            {
                return false;
            }
            bool bFound = false;
            foreach (string correlationID in inusecorrelationIDs)
            {
                if (string.IsNullOrEmpty(correlationID))
                {
                    continue;
                }
                if (name.StartsWith(correlationID))
                {
                    bFound = true;
                    break;
                }
            }
            return bFound;
        }

        /// <summary>
        /// Copies the device artwork database to temp, then mirrors the device's artwork files
        /// locally and records their names in correlationIDs. The array is sized as file count
        /// minus one, which assumes one database file in the folder; files whose names are not 13
        /// characters long are skipped and their slots stay null. A failed file copy stops the loop
        /// and makes the result false; otherwise the result is that of the database copy.
        /// </summary>
        private bool StoreArtWorkData()
        {
            bool bRet = true;
            bool bok = true;
            bok = CopyFromFileToNewPath(m_strDeviTunesDB, m_strTempArtWorkDBPath);

            if (bok)
            {
                if (m_fileSystem.DirectoryExists(m_strDeviArtWorkDB))
                {
                    if (!m_fileSystem.DirectoryExists(m_strDeviArtWorkPath))
                    {
                        DirectoryInfo arworkdir = Directory.CreateDirectory(m_strDeviArtWorkPath);
                    }
                    string[] strarrayOK = m_fileSystem.GetFiles(m_strDeviArtWorkDB);
                    // A folder with only the database file (one entry or fewer) leaves
                    // correlationIDs unchanged.
                    if (strarrayOK.Length > 1)
                    {
                        correlationIDs = new string[strarrayOK.Length - 1];
                        int i = 0;
                        foreach (string fileName in strarrayOK)
                        {
                            if (!fileName.Contains("ArtworkDB"))
                            {
                                System.IO.FileInfo file = new System.IO.FileInfo(fileName);
                                if (file.Name.Length != 13)
                                {
                                    continue;
                                }
                                correlationIDs[i] = file.Name;
                                i++;
                                string strDevPath = Path.Combine(m_strDeviArtWorkPath, file.Name);
                                bRet = CopyFromFileToNewPath(fileName, strDevPath);
                                if (!bRet)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return !bRet ? false : bok;
        }

        /// <summary>
        /// Each of the three copies defaults to success, so a file missing on the device does not
        /// fail the method; only a copy that was attempted and failed, or an exception, returns
        /// false. The in-progress flag is false for the whole copy and is set true afterwards
        /// whatever the outcome.
        /// </summary>
        private bool CopyDevMangeerFileToTmp()
        {
            bool bDBRet = true;
            bool bArtRet = true;
            bool bSDRet = true;
            bool bRet = false;
            m_bInitiTunesDBXmlOK = false;
            try
            {
                if (m_fileSystem.FileExists(m_strDeviTunesCDB))
                {
                    bDBRet = CopyFromFileToNewPath(m_strDeviTunesCDB, m_strTempiTunesDB);
                }
                if (m_fileSystem.FileExists(m_strDeviTunesDB))
                {
                    bArtRet = StoreArtWorkData();
                }
                if (m_bisshuffle)
                {
                    if (m_fileSystem.FileExists(m_strDeviTunesSD))
                    {
                        bSDRet = CopyFromFileToNewPath(m_strDeviTunesSD, m_strTempiTunesSD);
                    }
                }
                if (bDBRet && bArtRet && bSDRet)
                {
                    bRet = true;
                }

            }
            catch (Exception ex)
            {
                Loger.WriteLine("CopyDevMangeerFileToTmp error is: " + ex.Message, LogerLevel.Error);
            }
            m_bInitiTunesDBXmlOK = true;
            return bRet;
        }

        /// <summary>
        /// Tries the copy up to three times and waits 200 ms after every failed attempt, including
        /// the last. A missing source fails each attempt without throwing, so it costs about 600 ms
        /// and returns false. The first successful write ends the loop at once.
        /// </summary>
        private bool CopyFromFileToNewPath(string strSRC, string strDes)
        {
            bool bRet = false;
            for (int nCopy = 0; nCopy < 3; nCopy++)
            {
                try
                {
                    if (m_fileSystem.FileExists(strSRC))
                    {
                        using (Stream stream = m_fileSystem.Open(strSRC, OpenMode.ReadOnly))
                        {
                            bRet = IOSFileManager.WriteStreamToFile(m_fileSystem, strDes, stream);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("CopyFromFileToNewPath error is: " + ex.Message, LogerLevel.Error);
                    bRet = false;
                }
                if (bRet)
                {
                    break;
                }
                Loger.WriteLine("Wait CopyFromFileToNewPath nCopy = " + nCopy.ToString(), LogerLevel.Error);
                Thread.Sleep(200);
            }
            return bRet;
        }

        /// <summary>
        /// Works on a separately parsed copy of the temp database, not on m_itunesCDB. It renames
        /// the master playlist, writes that copy to temp and copies it to the device immediately,
        /// outside any SuspendSync batch. The helper results are not checked.
        /// </summary>
        public void SetDefaultplaylistName(string strname)
        {
            iTunesCDB itunesCDB;
            bool bok = ParseCDB(out itunesCDB);
            if (bok)
            {
                long masterPid = 0;
                int nRet = iTunesCDBHelper.GetMasterPlaylistPid(itunesCDB, out masterPid);
                bool bEdit = iTunesCDBHelper.EditPlayList(itunesCDB, masterPid, strname);
                bool bCreate = CreateNewiTunesDB(itunesCDB);
                bool bCopy = CopyDevMangeerFileToDev();
            }
        }

        /// <summary>
        /// Reads the name from a fresh parse of the temp file, so it reflects the last database
        /// written to temp rather than edits still pending in m_itunesCDB.
        /// </summary>
        public bool GetDefaultplaylistName(out string strname)
        {
            strname = string.Empty;
            iTunesCDB itunesCDB;
            bool bok = ParseCDB(out itunesCDB);
            if (!bok)
            {
                return false;
            }
            strname = iTunesCDBHelper.GetMasterPlaylistName(itunesCDB);
            Loger.WriteLine("GetDefaultplaylistName  is :" + strname, LogerLevel.Error);
            return true;
        }

        /// <summary>
        /// Replaces the cached playlist list wholesale with the helper's result; when no database
        /// is parsed, the existing list is kept.
        /// </summary>
        private void LoadPlayListInfo()
        {

            if (m_itunesCDB == null)
            {
                Loger.WriteLine("GetAllMedias itunesDB is null", LogerLevel.Error);
                return;
            }
            m_playListInfoList.Clear();
            m_playListInfoList = iTunesCDBHelper.GetAllPlayLists(m_itunesCDB);


        }

        /// <summary>
        /// Linear search returning the first cached track with the id, or null.
        /// </summary>
        private iPodMedia GetiPodMedia(long id)
        {
            int i = 0;
            for (i = 0; i < m_iPodMediaList.Count; i++)
            {
                if (id == m_iPodMediaList[i].Id)
                {
                    return m_iPodMediaList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Playlist membership comes from a fresh parse of the temp file; each member is then
        /// looked up in the cached track list and filtered by category. The method returns null
        /// only when that parse fails, and an empty array when nothing matches.
        /// </summary>
        public long[] GetPlaylistTracks(long playlist_pid, MediaDBCategoryType category)
        {
            long[] playlistTrackerPids = new long[1];
            int playlistCount = 0;
            List<long> playlisttrackers = new List<long>();
            iTunesCDB itunesCDB;
            bool bok = ParseCDB(out itunesCDB);
            if (bok)
            {
                int iRetGetTrackers = iTunesCDBHelper.GetPlaylistItemPids(playlist_pid, itunesCDB, out playlistTrackerPids, out playlistCount);
                int chk = 0;
                // A member is kept when its category bits are a subset of any code, that is
                // (Category & code) == Category. For example, a category whose int is 1 fails
                // against codes 6 and 4 (1&6=0, 1&4=0) but passes against code 1.
                int[] catrgoies = GetCategoryMediaTypes(category);
                for (chk = 0; chk < playlistCount; chk++)
                {

                    iPodMedia iPodmedia = new iPodMedia();
                    iPodmedia = GetiPodMedia(playlistTrackerPids[chk]);
                    // Members with no cached track, such as ids missing from m_iPodMediaList, are
                    // silently left out.
                    if (iPodmedia == null)
                    {
                        continue;
                    }
                    foreach (int catrgoey in catrgoies)
                    {
                        if ((int)iPodmedia.Category == ((int)iPodmedia.Category & catrgoey))
                        {
                            playlisttrackers.Add(iPodmedia.Id);
                            break;
                        }

                    }


                }

            }
            else
            {
                return null;
            }
            return playlisttrackers.ToArray();




        }
        /// <summary>
        /// 加入媒体到 IpodMeidaList
        /// </summary>
        private void Clear_devi_media()
        {
            // Rebuilds m_iPodMediaList from the parsed database, in database index order from 0 to
            // count-1.
            if (m_itunesCDB == null)
            {
                Loger.WriteLine("GetAllMedias itunesDB is null", LogerLevel.Error);
                return;
            }

            // addorder becomes the database index and m_nNumberInserted ends at the track count,
            // so later uploads continue the numbering.
            m_nNumberInserted = 0;
            m_iPodMediaList.Clear();
            m_ntrackCount = iTunesCDBHelper.GetMediaAllCount(m_itunesCDB);
            for (int nCount = 0; nCount < m_ntrackCount; nCount++)
            {
                iPodMedia media = new iPodMedia();
                iTunesDB_Track trackInfo = new iTunesDB_Track();
                iTunesCDBHelper.GetMediaTrack(nCount, m_itunesCDB, out trackInfo);

                media.Id = trackInfo.ituensdb_track.pid;
                media.FileSize = (long)trackInfo.ituensdb_track.filesize;
                media.Bitrate = (int)trackInfo.ituensdb_track.bitrate;
                media.BPM = trackInfo.ituensdb_track.BPM;
                media.Volume = trackInfo.ituensdb_track.Volume;

                // A zero time field means "not set", so the media keeps its default date instead
                // of the converter's result for zero.
                if (trackInfo.ituensdb_track.LastPlayedTime != 0)
                {
                    media.LastPlayDate = IOSUtils.DateTimeFrom1904(trackInfo.ituensdb_track.LastPlayedTime);
                }

                if (trackInfo.ituensdb_track.LastSkipped != 0)
                {
                    media.LastSkipDate = IOSUtils.DateTimeFrom1904(trackInfo.ituensdb_track.LastSkipped);
                }

                if (trackInfo.ituensdb_track.addtime != 0)
                {
                    media.AddedTime = IOSUtils.DateTimeFrom1904((long)trackInfo.ituensdb_track.addtime);
                }

                if (trackInfo.ituensdb_track.modifytime != 0)
                {
                    media.ModifiedTime = IOSUtils.DateTimeFrom1904((long)trackInfo.ituensdb_track.modifytime);
                }

                if (trackInfo.ituensdb_track.ReleaseData != 0)
                {
                    media.ReleaseDate = IOSUtils.DateTimeFrom1904_8((long)trackInfo.ituensdb_track.ReleaseData);
                }
                // Category comes from the raw media kind through MediaCategoryToMediaType, while
                // the raw value is also kept in MediaKind; MediaType is Video only when
                // MovieFileFlag equals 1.
                media.Category = MediaCategoryToMediaType((int)trackInfo.ituensdb_track.MeidaType);
                media.MediaType = trackInfo.ituensdb_track.MovieFileFlag == 1 ? MediaDBType.Video : MediaDBType.Audio;
                media.MediaKind = (int)trackInfo.ituensdb_track.MeidaType;
                media.SampleRate = (int)trackInfo.ituensdb_track.sampleRate;
                media.Year = (int)trackInfo.ituensdb_track.year;
                media.Season = (int)trackInfo.ituensdb_track.SeasonNumber;
                media.PlayCountUser = (int)trackInfo.ituensdb_track.playCount;
                media.TrackCount = (int)trackInfo.ituensdb_track.TotalTracks;
                media.TrackNumber = (int)trackInfo.ituensdb_track.TrackNumber;
                media.Duration = trackInfo.ituensdb_track.length;
                media.DiscNumber = (int)trackInfo.ituensdb_track.DiscNumber;
                media.DiscCount = (int)trackInfo.ituensdb_track.TotalDisc;
                media.Rating = (int)trackInfo.ituensdb_track.StartRating;

                if (trackInfo.ituensdb_track.Purchased != 0)
                {
                    media.PurchaseDate = IOSUtils.DateTimeFrom1904_8(trackInfo.ituensdb_track.Purchased);
                }

                media.EpisodeNumber = (int)trackInfo.ituensdb_track.EpisodeNumber;
                media.SkipCountUser = (int)trackInfo.ituensdb_track.Skipcount;
                media.AlbumRating = (int)trackInfo.ituensdb_track.AlbumStars;
                media.SkipWhenShuffling = trackInfo.ituensdb_track.Skip_when_shuffling;
                media.RememberPlaybackPosition = trackInfo.ituensdb_track.Remember_playback_position;

                media.Name = trackInfo.title;
                // Database paths use colons as separators and are turned into slash paths so they
                // can be opened through m_fileSystem, e.g. ":a:b:c.mp3" becomes "/a/b/c.mp3".
                media.Path = trackInfo.path.Replace(":", "/");
                media.Album = trackInfo.album;
                media.Artist = trackInfo.artist;
                media.Genre = trackInfo.genre;
                media.Description = trackInfo.description;
                media.Composer = trackInfo.composer;
                media.Artist = trackInfo.artist;
                media.AlbumArtist = trackInfo.albumartist;

                media.Comments = trackInfo.comments;

                // Text fields without a dedicated Media property are carried in the Properties
                // collection under their kinds.
                media.Properties.Add(MediaPropertyKind.Kind, trackInfo.kind);
                media.Properties.Add(MediaPropertyKind.Category, trackInfo.category);
                media.Properties.Add(MediaPropertyKind.Series, trackInfo.EpisodeShow);
                media.Properties.Add(MediaPropertyKind.Episode, trackInfo.EpisodeID);
                media.Properties.Add(MediaPropertyKind.Grouping, trackInfo.grouping);

                m_ltotalSize = m_ltotalSize + media.FileSize;
                media.addorder = nCount;
                m_nNumberInserted = nCount + 1;
                m_iPodMediaList.Add(media);
            }
            Loger.WriteLine("MediaDB GetAllMedias() MediaNumber = " + m_iPodMediaList.Count.ToString(), LogerLevel.Error);
        }

        /// <summary>
        /// Returns 0 for every name, so insertmedia puts each media at the head of the list.
        /// </summary>
        private int GetqsortPosition(string name)
        {
            int nposition = 0;
            return nposition;
        }

        private void insertmedia(iPodMedia media)
        {
            int nPos = GetqsortPosition(media.Name);
            m_iPodMediaList.Insert(nPos, media);
        }
        /// <summary>
        /// Explicit cases are checked before the ranges, so 12 gives Podcast even though 8..15 is
        /// otherwise Audiobook. Traced values: 1 gives Music, 3 gives Movie, 5 gives Podcast, 9
        /// gives Audiobook, 2097153 gives iTunesU, 40 gives MusicVideo, 100 gives TVShow, and 0 or
        /// 200 gives Unknown.
        /// </summary>
        public MediaDBCategoryType MediaCategoryToMediaType(int type)
        {
            switch (type)
            {
                case 1:
                    return MediaDBCategoryType.Music;
                case 2:
                case 3:
                    return MediaDBCategoryType.Movie;
                case 12:
                case 8196:
                case 8198:
                case 8204:
                    return MediaDBCategoryType.Podcast;
                default:
                    if ((type >= 4) && (type < 8))
                    {
                        return MediaDBCategoryType.Podcast;
                    }
                    else if ((type >= 8) && (type < 16))
                    {
                        return MediaDBCategoryType.Audiobook;
                    }
                    else if ((type == 2097152) ||
                        (type == 2097153) ||
                        (type == 2097154) ||
                        (type >= 16) && (type < 32))
                    {
                        return MediaDBCategoryType.iTunesU;
                    }
                    else if ((type == 35) ||
                            type >= 32 && type < 64)
                    {
                        return MediaDBCategoryType.MusicVideo;
                    }
                    else if ((type >= 64) &&
                            (type < 128))
                    {
                        return MediaDBCategoryType.TVShow;
                    }
                    return MediaDBCategoryType.Unknown;
            }
        }

        /// <summary>
        /// Re-parses the temp database into m_itunesCDB and writes its XML form to temp only when
        /// debug logging is enabled. A missing file or a failed parse leaves m_itunesCDB null; an
        /// exception is logged and leaves whatever ParseCDB assigned.
        /// </summary>
        private void ChangeiTunesDBToXMLFile()
        {
            try
            {
                if (m_fileSystem.FileExists(m_strTempiTunesDB))
                {
                    bool bok = ParseCDB(out m_itunesCDB);
                    if (bok)
                    {
                        if ((Loger.LogerLevel & LogerLevel.Debug) == LogerLevel.Debug)
                        {
                            using (FileStream fsTmpiTunesXml = new FileStream(m_strTempiTunesDBXMLPath,
                                FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                bool bRet = iTunesCDBHelper.ReadCDBXMLContent(m_itunesCDB, fsTmpiTunesXml);
                            }
                        }
                    }
                    else
                    {
                        m_itunesCDB = null;
                    }

                }
                else
                {
                    m_itunesCDB = null;
                }

            }
            catch (Exception ex)
            {
                Loger.WriteLine("ChangeiTunesDBToXMLFile () error is: " + ex.Message, LogerLevel.Error);
            }
        }

        /// <summary>
        /// Reads the whole XML file as UTF-8; the result is empty when the file is missing or
        /// reading throws.
        /// </summary>
        private void CopyDataToLocalDBFile(out string tempCopyData)
        {
            tempCopyData = string.Empty;
            try
            {
                byte[] buf;
                long iDBlen = 0;
                if (File.Exists(m_strTempiTunesDBXMLPath))
                {
                    FileInfo localmediaiTunesDBInfo = new FileInfo(m_strTempiTunesDBXMLPath);
                    iDBlen = localmediaiTunesDBInfo.Length;
                    buf = new byte[iDBlen];

                    FileStream fs = new FileStream(m_strTempiTunesDBXMLPath, FileMode.Open);
                    int iRet = fs.Read(buf, 0, (int)iDBlen);
                    fs.Close();
                    tempCopyData = Encoding.UTF8.GetString(buf);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The order matters: the first call writes the XML file that the second call reads back
        /// into info_content.
        /// </summary>
        private void ParseInfoPlistFile(out string info_content)
        {
            info_content = string.Empty;
            ChangeiTunesDBToXMLFile();
            CopyDataToLocalDBFile(out info_content);
        }

        /// <summary>
        /// Does nothing for non-shuffle devices and returns true with a null database. For shuffle
        /// devices it reads the whole temp SD copy into memory, and a non-zero parser result makes
        /// the method return false.
        /// </summary>
        private bool ParseSD(out iTunesSD iTunesSD)
        {
            bool bRet = true;
            iTunesSD = null;
            try
            {
                if (m_bisshuffle)
                {
                    if (iTunesSD != null)
                    {

                        iTunesSD.Release();
                        iTunesSD = null;
                    }
                    iTunesSD = iTunesSDHelper.CreateiTunesSD();
                    using (Stream ss = m_fileSystem.Open(m_strTempiTunesSD, OpenMode.ReadOnly))
                    {
                        Loger.WriteLine("Start read m_striTunesSDPath", LogerLevel.Error);
                        long sslen = ss.Length;
                        byte[] buf = new byte[sslen];
                        int iRet = ss.Read(buf, 0, buf.Length);
                        Loger.WriteLine("End read m_striTunesSDPath， SD length is : " + sslen.ToString(), LogerLevel.Error);
                        int nCondition = iTunesSD.ParseSD(buf, sslen);
                        Loger.WriteLine("End read ParseSD", LogerLevel.Debug);
                        if (nCondition != 0)
                        {
                            bRet = false;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                Loger.WriteLine("ParseSD() error is :" + ex.Message, LogerLevel.Error);
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Returns a newly created database object on each call, which the caller owns. The whole
        /// temp file is read into one buffer and success means Parse returned 0. When Parse fails,
        /// the created object is still handed back together with false.
        /// </summary>
        private bool ParseCDB(out iTunesCDB itunesCDB)
        {
            itunesCDB = null;
            try
            {
                if (!m_fileSystem.FileExists(m_strTempiTunesDB))
                {
                    Loger.WriteLine("Start ParseCDB m_striTunesDBPath  no ExsistFile", LogerLevel.Error);
                    return false;
                }
                if (itunesCDB != null)
                {
                    itunesCDB.Release();
                }
                itunesCDB = iTunesCDBHelper.CreateiTunesCDB();
                using (Stream ss = m_fileSystem.Open(m_strTempiTunesDB, OpenMode.ReadOnly))
                {
                    Loger.WriteLine("Start read ParseCDB m_striTunesDBPath", LogerLevel.Error);
                    long sslen = ss.Length;
                    byte[] buf = new byte[sslen];
                    int iRet = ss.Read(buf, 0, buf.Length);
                    Loger.WriteLine("End read m_striTunesDBPath", LogerLevel.Error);
                    return (itunesCDB.Parse(buf, buf.Length, iTunesCDBVersion.iPod, m_ncdbOK) == 0);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ParseCDB " + ex.Message, LogerLevel.Error);
                return false;
            }
        }


        /// <summary>
        /// Queues a completion record; PerformSync fires the progress once the databases have been
        /// copied to the device.
        /// </summary>
        private bool AppendOperation(IProgress progress)
        {
            operations.Add(new Operation(progress));
            return true;
        }
        /// <summary>
        /// Queues an upload whose stream, device path and thumbnail PerformSync consumes when the
        /// outermost batch ends.
        /// </summary>
        private bool AppendUploadOperation(long id, string uid, string mediaPath, Stream srcStream, Bitmap thumbnail, IProgress progress)
        {
            uploadOperations.Add(new UploadOperation(id, uid, mediaPath, srcStream, thumbnail, progress));
            return true;
        }

        /// <summary>
        /// Counts directly in the parsed database by summing the helper's count for each code; for
        /// Podcast this is count(6) + count(4).
        /// </summary>
        public int GetCount(MediaDBCategoryType type)
        {
            int countOftype = 0;
            int[] catrgoies = GetCategoryMediaTypes(type);
            foreach (int catrgoey in catrgoies)
            {
                countOftype = countOftype + iTunesCDBHelper.GetMediaTrackCount(m_itunesCDB, catrgoey);
            }
            return countOftype;
        }
        /// <summary>
        /// Same sum as GetCount, but returns false with 0 when no database is parsed.
        /// </summary>
        public bool GetMediaCount(out int count, MediaDBCategoryType category)
        {
            count = 0;
            if (m_itunesCDB == null)
            {
                return false;
            }
            int[] catrgoies = GetCategoryMediaTypes(category);
            foreach (int catrgoey in catrgoies)
            {
                count = count + iTunesCDBHelper.GetMediaTrackCount(m_itunesCDB, catrgoey);
            }
            return true;
        }
        /// <summary>
        /// Sums file sizes from the cached track list; a track counts when (int)Category exactly
        /// equals a code, which is stricter than the subset test in GetPlaylistTracks.
        /// </summary>
        public bool GetSize(out long size, MediaDBCategoryType type)
        {
            size = 0;
            if (m_itunesCDB == null)
            {
                return false;
            }
            int songCount = m_iPodMediaList.Count;
            int chk = 0;
            int[] catrgoies = GetCategoryMediaTypes(type);
            for (chk = 0; chk < songCount; chk++)
            {
                foreach (int catrgoey in catrgoies)
                {
                    if ((int)m_iPodMediaList[chk].Category == catrgoey)
                    {
                        size = size + m_iPodMediaList[chk].FileSize;
                        break;
                    }

                }

            }
            return true;
        }
        /// <summary>
        /// Reports the size result through the progress and fires completion in both the success
        /// and the failure case.
        /// </summary>
        public bool GetMediaSize(out long size, MediaDBCategoryType category, IProgress progress)
        {
            bool ret = GetSize(out size, category);
            if (ret == false)
            {
                progress.ErrorText = "GetSize Error";
                progress.SyncResult = SyncResult.Error;
            }
            else
            {
                progress.SyncResult = SyncResult.Success;
            }
            progress.FireComplete();
            return ret;
        }
        /// <summary>
        /// Deletes every cached track of the category. The tracks are removed from the database,
        /// the shuffle database, every playlist and the default playlist, and from the cache, while
        /// the media file on the device is deleted immediately rather than at flush time. GetMedias
        /// returns an array snapshot, so removing from m_iPodMediaList inside the loop is allowed.
        /// </summary>
        public bool Clear(MediaDBCategoryType type)
        {
            Media[] medias = GetMedias(type);
            if (medias == null)
            {
                return false;
            }
            foreach (Media media in medias)
            {
                NSDictionary newDictionary = new NSDictionary();
                newDictionary.Add("operation", "delete_track");
                newDictionary.Add("pid", media.Id);
                int newindex = m_operations.Add(newDictionary);
                // Without a parsed database only the delete_track record is appended, and the
                // track stays in the cache and on the device.
                if (m_itunesCDB != null)
                {
                    iTunesCDBHelper.DeleteiPodMedia(m_itunesCDB, media.Id);
                    if (m_bisshuffle)
                    {
                        iTunesSDHelper.DelMediaFromiTunesSD(this.m_iTunesSD, (media as iPodMedia));
                    }
                    int playlistnum;
                    // Playlists are visited by index, and removal is attempted in each playlist
                    // whether or not it contains the track.
                    if (m_itunesCDB.GetPlayListCount(out playlistnum) == 0)
                    {
                        for (int i = 0; i < playlistnum; i++)
                        {
                            long playlistpid;
                            if (m_itunesCDB.GetPlayListPid(i, out playlistpid) == 0)
                            {
                                iTunesCDBHelper.RemoveMediaFromPlaylist(m_itunesCDB, playlistpid, media.Id);
                            }
                        }
                    }
                    iTunesCDBHelper.RemoveMediaFromDefaultPlaylist(m_itunesCDB, media.Id);
                    DeletePathFromFileSystem(media.Path);
                    long mediaId = media.Id;
                    m_iPodMediaList.RemoveAll(p => p.Id == mediaId);
                }
            }
            return true;
        }
        /// <summary>
        /// Batched form of Clear. It returns true whatever the inner Clear reports, and the finally
        /// block flushes when this is the outermost batch.
        /// </summary>
        public bool Clear(MediaDBCategoryType category, IProgress progress)
        {
            try
            {
                SuspendSync();
                bool ret = Clear(category);
                bool bret = AppendOperation(progress);
                return true;

            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB Clear() error is " + ex.Message, LogerLevel.Error);
                return false;
            }
            finally
            {
                PerformSync();
            }



        }
        /// <summary>
        /// Returns a new array, so callers can change m_iPodMediaList while iterating the result.
        /// </summary>
        private Media[] GetMediasByCategory(MediaDBCategoryType category)
        {
            List<Media> medias = new List<Media>();

            int songCount = m_iPodMediaList.Count;
            int chk = 0;
            int[] catrgoies = GetCategoryMediaTypes(category);
            for (chk = 0; chk < songCount; chk++)
            {
                foreach (int catrgoey in catrgoies)
                {
                    if ((int)m_iPodMediaList[chk].Category == catrgoey)
                    {
                        medias.Add(m_iPodMediaList[chk]);
                        break;
                    }

                }

            }
            return medias.ToArray();
        }
        public Media[] GetMedias(MediaDBCategoryType category)
        {
            Loger.WriteLine("GetMedias is run ", LogerLevel.Error);
            return GetMediasByCategory(category);
        }
        public Media GetMedia(long id)
        {
            foreach (Media media in m_iPodMediaList)
            {
                if (media.Id == id)
                {

                    return media;
                }
            }
            return null;
        }
        /// <summary>
        /// Artwork copy-back is switched off for this edit. PerformSync in the finally block runs
        /// before the flag is restored, so the flush skips artwork; only Name is mirrored into the
        /// cached track.
        /// </summary>
        public bool EditMedia(Media media, IProgress progress)
        {
            try
            {
                SuspendSync();
                if (m_itunesCDB != null)
                {
                    m_bArtworkInit = false;
                    bool ret = iTunesCDBHelper.EditiPodMedia(m_itunesCDB, media);
                    if (ret)
                    {
                        int index = m_iPodMediaList.FindIndex(p => p.Id == media.Id);
                        if (index >= 0)
                        {
                            m_iPodMediaList[index].Name = media.Name;
                        }
                    }
                }
                return AppendOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB EditMedia() error is " + ex.Message, LogerLevel.Error);
                return false;
            }
            finally
            {
                PerformSync();
                m_bArtworkInit = true;
            }
        }
        /// <summary>
        /// Deletes from the database, the shuffle database and the artwork database when one exists
        /// with more than one correlation ID. The media file on the device is deleted immediately,
        /// and the track is removed from the cache and from every playlist. An unknown id still
        /// queues an operation and returns true.
        /// </summary>
        public bool DeleteMedia(long id, IProgress progress)
        {
            Loger.WriteLine("DeleteMedia start", LogerLevel.Error);
            try
            {
                SuspendSync();
                Media media = GetMedia(id);

                if (m_itunesCDB != null)
                {
                    if (media != null)
                    {
                        bool bDeleteiPodMedia = iTunesCDBHelper.DeleteiPodMedia(m_itunesCDB, id);
                        if (m_bisshuffle)
                        {
                            iTunesSDHelper.DelMediaFromiTunesSD(this.m_iTunesSD, (media as iPodMedia));
                        }
                        if (m_fileSystem.FileExists(m_strDeviTunesDB) && correlationIDs != null && correlationIDs.Length > 1)
                        {
                            bool bok = ArtworkHelper.DelArtworkDBItem(correlationIDs, m_ArtWork, media.Id, 0, m_strDeviArtWorkPath);
                        }

                        bool bIsDelSucess = DeletePathFromFileSystem(media.Path);

                        int index = m_iPodMediaList.FindIndex(p => p.Id == id);

                        if (index >= 0)
                        {
                            m_iPodMediaList.RemoveAt(index);
                        }

                        int playlistnum;
                        if (m_itunesCDB.GetPlayListCount(out playlistnum) == 0)
                        {
                            for (int i = 0; i < playlistnum; i++)
                            {
                                long playlistpid;
                                if (m_itunesCDB.GetPlayListPid(i, out playlistpid) == 0)
                                {
                                    iTunesCDBHelper.RemoveMediaFromPlaylist(m_itunesCDB, playlistpid, id);
                                }
                            }
                        }
                        bool bRetMediaDeFaultPlaylist = iTunesCDBHelper.RemoveMediaFromDefaultPlaylist(m_itunesCDB, id);
                    }

                }
                return AppendOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB DeleteMedia() error is " + ex.Message, LogerLevel.Error);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        /// <summary>
        /// Streams the device file in 64 KiB chunks to the caller's stream. Both failure paths set
        /// an error, fire completion and return false; the success path does not fire completion
        /// here.
        /// </summary>
        public bool DownloadMedia(long id, Stream destStream, IProgress process)
        {
            Media media = GetMedia(id);
            if (media != null)
            {
                if (m_fileSystem.FileExists(media.Path))
                {
                    using (Stream mediaStream = m_fileSystem.Open(media.Path, OpenMode.ReadOnly))
                    {
                        StreamProcessCopyer copy = new StreamProcessCopyer(mediaStream, destStream, process, null, 65536);
                        copy.Excute();
                    }
                    return true;
                }
                else
                {
                    process.ErrorText = "MedieFile do not Exsist";
                    process.SyncResult = SyncResult.Error;
                }
            }
            else
            {
                process.ErrorText = "MediaInfo do not Exsist";
                process.SyncResult = SyncResult.Error;
            }
            process.FireComplete();
            return false;
        }
        public bool CreateNewId(out long mediaId)
        {
            mediaId = IOSUtils.GenerateRandomLongId();
            return true;
        }

        private bool DeletePathFromFileSystem(string strPath)
        {
            bool bIsDelSucess = m_fileSystem.DeleteFile(strPath);
            return bIsDelSucess;
        }

        /// <summary>
        /// Picks a random folder under PATH_MEDIA (argument 3 for shuffle devices, 49 otherwise)
        /// and creates it if needed. It then draws random file names until one is unused, keeping
        /// the source extension; for example, "song.mp3" yields PATH_MEDIA + folder + "/" + random
        /// name + ".mp3".
        /// </summary>
        private string GetiTunesStoragePath(string name)
        {
            string iTunesStoragePath = string.Empty;
            if (m_bisshuffle)
            {
                iTunesStoragePath = PATH_MEDIA + IOSUtils.GetRandomMusicName(3);
            }
            else
            {
                iTunesStoragePath = PATH_MEDIA + IOSUtils.GetRandomMusicName(49);
            }
            if (!m_fileSystem.DirectoryExists(iTunesStoragePath))
            {
                bool bdirok = m_fileSystem.CreateDirectory(iTunesStoragePath);
            }
            string valiName = IOSUtils.GetRandomFileName();
            string valiPath = iTunesStoragePath + "/" + valiName + Path.GetExtension(name);
            while (m_fileSystem.FileExists(valiPath))
            {
                valiName = IOSUtils.GetRandomFileName();
                valiPath = iTunesStoragePath + "/" + valiName + Path.GetExtension(name);
            }
            return iTunesStoragePath + "/" + valiName + Path.GetExtension(name);
        }

        /// <summary>
        /// Returns null instead of throwing when the tag library cannot read the stream. The read
        /// moves the stream position, which AddMedia restores.
        /// </summary>
        private static AbstractMetaFile CreateTagFile(string name, Stream srcStream)
        {
            MediaFile file = new MediaFile(name, srcStream);
            try
            {
                AbstractMetaFile tagfile = AbstractMetaFile.Create(file);
                return tagfile;

            }
            catch (Exception ex)
            {
                Loger.WriteLine("CreateTagFile Error" + ex.Message, LogerLevel.Error);
                return null;
            }



        }

        /// <summary>
        /// Uses the first embedded picture when the tags have one. Copying into new Bitmap(image)
        /// lets the MemoryStream be disposed, because a GDI+ image from FromStream needs its stream
        /// to stay open. Video files without a picture fall back to a frame from
        /// Common.GetVideoArtwork, which needs the source to be a FileStream so its path can be
        /// passed on.
        /// </summary>
        private Bitmap GetThumbnail(AbstractMetaFile tagfile, string name, Stream mediastream, MediaDBType mediaType)
        {
            Bitmap bitmap = null;
            if (tagfile != null)
            {
                if (tagfile.Tag.Pictures.Length > 0)
                {
                    IPicture img = tagfile.Tag.Pictures[0];
                    byte[] imagepic = img.Data.Data;
                    if (imagepic != null && imagepic.Length > 0)
                    {
                        using (MemoryStream stream = new MemoryStream(imagepic))
                        {
                            Image image = Bitmap.FromStream(stream);

                            bitmap = new Bitmap(image);
                        }
                    }
                }
                else
                {
                    bitmap = null;
                }
            }
            if (bitmap == null)
            {


                if ((tagfile.Properties.MediaTypes & MediaTypes.Video) == MediaTypes.Video)
                {
                    string strThumbnailPath = string.Empty;
                    string strStreamPath = (mediastream as FileStream).Name;
                    try
                    {
                        int retGetvideoartwork = Common.GetVideoArtwork(strStreamPath, out strThumbnailPath);
                        if (retGetvideoartwork == 0)
                        {
                            if (!string.IsNullOrEmpty(strThumbnailPath))
                            {
                                bitmap = new Bitmap(strThumbnailPath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                        Loger.WriteLine(string.Format("GetThumbnail Error:{0}", ex.Message), LogerLevel.Error);
                    }
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Builds an iPodMedia from the stream's tags, then replaces the category with the caller's
        /// type and the size with the stream length. It returns false with null outputs when the
        /// stream is null or its tags cannot be read; a thumbnail failure is only logged and leaves
        /// artwork null.
        /// </summary>
        public bool AddMedia(long mediaId, string name, Stream srcStream, MediaDBCategoryType type, out iPodMedia media, out Bitmap artwork)
        {
            if (srcStream == null)
            {
                media = null;
                artwork = null;
                return false;
            }
            artwork = null;
            long position = srcStream.Position;
            AbstractMetaFile tagFile = CreateTagFile(name, srcStream);

            // Tag parsing moves the stream, so the position is restored before the thumbnail step
            // and before the later upload copy.
            srcStream.Position = position;
            IMediaFileInfo mediaFileInfo = null;
            IRemoteMediaInfo mediaInfo = null;
            if (tagFile != null)
            {
                media = new iPodMedia();
                media.Id = mediaId;
                SetMedia(media, name, tagFile, mediaFileInfo);
                media.Category = type;
                media.FileSize = srcStream.Length;

                try
                {
                    artwork = GetThumbnail(tagFile, name, srcStream, media.MediaType);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format("Get ArtWork Exception:{0}", ex.StackTrace), LogerLevel.Error);
                }
                return true;
            }
            media = null;
            artwork = null;
            return false;
        }

        /// <summary>
        /// Copies tag fields into the media; MediaType starts at None and collects one flag per
        /// content kind, so a file with audio and video becomes Video | Audio. An Apple tag is
        /// preferred over Id3v2 for the feed URL and dates, and a null title becomes empty so the
        /// file-name fallback at the end applies.
        /// </summary>
        private void SetMedia(iPodMedia media, string name, AbstractMetaFile tagFile, IMediaFileInfo mediaFileInfo)
        {
            if (tagFile != null)
            {
                media.Bitrate = tagFile.Properties.AudioBitrate;
                media.SampleRate = tagFile.Properties.AudioSampleRate;
                media.Album = tagFile.Tag.Album;
                media.AlbumArtist = tagFile.Tag.FirstAlbumArtist;
                media.Artist = tagFile.Tag.FirstPerformer;
                media.Comments = tagFile.Tag.Comment;
                media.Composer = tagFile.Tag.FirstComposer;
                media.AddedTime = DateTime.Now;
                media.Description = tagFile.Properties.Description;
                media.Duration = tagFile.Properties.Duration.TotalMilliseconds;
                media.Name = tagFile.Tag.Title;
                if (media.Name == null)
                {
                    media.Name = string.Empty;
                }
                media.discCount = (int)tagFile.Tag.DiscCount;
                media.disc = (int)tagFile.Tag.Disc;
                media.Genre = tagFile.Tag.FirstGenre;
                media.grouping = tagFile.Tag.Grouping;
                media.albumSort = tagFile.Tag.AlbumSort;
                media.sortAlbumtAritist = tagFile.Tag.FirstAlbumArtistSort;
                media.composersSort = tagFile.Tag.FirstComposerSort;
                media.titleSort = tagFile.Tag.TitleSort;
                media.TrackCount = (int)tagFile.Tag.TrackCount;
                media.TrackNumber = (int)tagFile.Tag.Track;
                media.Year = (int)tagFile.Tag.Year;
                media.MediaType = MediaDBType.None;
                if ((tagFile.Properties.MediaTypes & MediaTypes.Video) == MediaTypes.Video)
                {
                    media.MediaType |= MediaDBType.Video;
                }
                if ((tagFile.Properties.MediaTypes & MediaTypes.Audio) == MediaTypes.Audio)
                {
                    media.MediaType |= MediaDBType.Audio;
                }

                if ((tagFile.Properties.MediaTypes & MediaTypes.Photo) == MediaTypes.Photo)
                {
                    media.MediaType |= MediaDBType.Photo;
                }

                if ((tagFile.Properties.MediaTypes & MediaTypes.Text) == MediaTypes.Text)
                {
                    media.MediaType |= MediaDBType.Text;
                }
                MetaTag tag = tagFile.GetTag(TagTypes.Apple);
                if (tag == null)
                {
                    tag = tagFile.GetTag(TagTypes.Id3v2);
                }
                if (tag != null)
                {
                    media.FeedURL = tag.FeedUrl;
                    media.ReleaseDate = tag.ReleaseDate;
                    media.PurchaseDate = tag.PurchaseDate;
                }
            }

            // Stream analysis, when supplied, overrides the tag values. Length is multiplied by
            // 1000 (for example 215.5 becomes 215500 for Duration), and a readable video stream
            // resets MediaType to Video alone.
            if (mediaFileInfo != null)
            {
                media.MediaType = MediaDBType.Audio;
                if (mediaFileInfo.Programs.Count > 0)
                {
                    media.Duration = (double)mediaFileInfo.Length * 1000d;
                    IMediaProgramInfo programInfo = mediaFileInfo.Programs[0];
                    if (programInfo != null)
                    {
                        if (programInfo.AudioStreams != null)
                        {
                            if (programInfo.AudioStreams.Count > 0)
                            {
                                IMediaAudioInfo audioStream = programInfo.AudioStreams[0];
                                if (audioStream != null)
                                {
                                    media.Bitrate = audioStream.Bitrate;
                                    media.SampleRate = audioStream.SampleRate;
                                    media.audioformat = (int)audioStream.FourCC;
                                }
                            }

                        }
                        if (programInfo.VideoStreams != null)
                        {
                            if (programInfo.VideoStreams.Count > 0)
                            {
                                IMediaVideoInfo videoStream = programInfo.VideoStreams[0];
                                if (videoStream != null)
                                {
                                    media.Resolution = new Size(videoStream.Width, videoStream.Height);
                                    media.MediaType = MediaDBType.Video;
                                }
                            }
                        }
                    }
                }

            }
            // Falls back to the file name without extension, e.g. "C:\x\My Song.mp3" gives "My
            // Song".
            if (string.IsNullOrEmpty(media.Name))
            {
                media.Name = Path.GetFileNameWithoutExtension(name);
            }
        }
        /// <summary>
        /// Registers the track in the caches and the databases at once, but the file bytes are
        /// written only by PerformSync through the queued UploadOperation. A non-nested call
        /// therefore writes everything in its own finally block. The early error returns fire the
        /// progress themselves and queue nothing.
        /// </summary>
        public bool UploadMedia(long mediaId, string name, Stream srcStream, MediaDBCategoryType category, IProgress progress)
        {
            try
            {
                SuspendSync();
                Loger.WriteLine("start UploadMedia", LogerLevel.Error);
                if (srcStream == null || srcStream.CanRead == false)
                {
                    progress.SyncResult = SyncResult.Error;
                    progress.FireComplete();
                    return false;
                }
                long position = srcStream.Position;
                iPodMedia media;
                Bitmap artwork;
                if (!AddMedia(mediaId, name, srcStream, category, out media, out artwork))
                {
                    progress.SyncResult = SyncResult.Error;
                    progress.FireComplete();
                    return false;
                }
                DriveInfo remoteDriverInfo = new DriveInfo(m_strDeviPath);
                // Keeps 1 MiB of headroom on the drive holding the device path; with 10485760
                // bytes free, a 9437184-byte file fails because 10485760 - 1048576 = 9437184 is
                // not greater than the size.
                if ((remoteDriverInfo.AvailableFreeSpace - 1048576) <= media.FileSize)
                {
                    progress.SyncResult = SyncResult.Error;
                    progress.FireComplete();
                    return false;
                }
                // The path, addorder and cache entry are assigned before the database add, so the
                // track is queryable right away and numbered after the existing tracks.
                media.Path = GetiTunesStoragePath(name);
                media.addorder = m_nNumberInserted;
                m_iPodMediaList.Add(media);
                m_nNumberInserted++;


                if (media.Category == MediaDBCategoryType.iTunesU || media.Category == MediaDBCategoryType.Podcast)
                {
                    bool bRet = iTunesCDBHelper.PodcastORiTunesUPlaylistExsit(m_itunesCDB,
                        m_playListInfoList, media, nHashType);
                }

                int artworksize = 0;
                int artworkID = 0;


                // Artwork is added only when a temp artwork database exists, a thumbnail was found
                // and correlation IDs were recorded; otherwise the id and size stay 0. The size is
                // height*width-1, e.g. 320x320 gives 102399.
                if (m_fileSystem.FileExists(m_strTempArtWorkDBPath) && artwork != null &&
                    correlationIDs != null && correlationIDs.Length > 1)
                {
                    artworksize = artwork.Height * artwork.Width - 1;
                    artworkID = ArtworkHelper.GetNexArtworkID(m_ArtWork);
                    bool bok = ArtworkHelper.AddAtrworkItem(correlationIDs, m_ArtWork, artwork, media.Id, artworkID,
                        m_strDeviArtWorkPath);
                }
                media.artworkId = artworkID;
                media.artworksize = artworksize;
                if (m_itunesCDB != null)
                {
                    iTunesCDBHelper.AddiPodMedia(m_itunesCDB, media, category, media.artworkId, media.artworksize, nHashType);
                    bool bok = iTunesCDBHelper.AddMediaToDefaultPlaylist(m_itunesCDB, media.Id);
                    if (m_bisshuffle)
                    {
                        bool bShuffleok = iTunesSDHelper.AddMediaToiTunesSD(m_iTunesSD, media as iPodMedia);

                    }
                }
                return AppendUploadOperation(media.Id, media.Id.ToString(), media.Path, srcStream, artwork, progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format("Upload Media FileOperation Exception:{0}", ex.StackTrace), LogerLevel.Error);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        public bool FixId(long uploadId, out long fixedId)
        {
            fixedId = uploadId;
            return true;
        }
        /// <summary>
        /// Lists the cached playlists except the master playlist, playlists with the podcast flag,
        /// and those whose distinguished value is 34 or 11; each one is looked up in m_itunesCDB.
        /// </summary>
        private IPlayListInfo[] GetAllPlayList()
        {
            List<iPodPlayListInfo> playlistList = new List<iPodPlayListInfo>();
            foreach (iPodPlayListInfo playListInfo in m_playListInfoList)
            {
                MEDIA_PLAYLIST mediaplaylist = new MEDIA_PLAYLIST();
                iTunesCDBHelper.GetMediaPlayLists(playListInfo.Id, m_itunesCDB, out mediaplaylist);
                if (mediaplaylist.isMasterPlaylistflag == 0)
                {
                    if (mediaplaylist.podcastFlag == 0 && mediaplaylist.distinguished != 34 && mediaplaylist.distinguished != 11)
                    {
                        playlistList.Add(playListInfo);
                    }
                }

            }
            return playlistList.ToArray();
        }
        public IPlayListInfo[] GetPlaylists()
        {
            Loger.WriteLine("GetPlaylists is run ", LogerLevel.Error);
            return GetAllPlayList();
        }
        /// <summary>
        /// Searches the unfiltered cache, so it can return the master or a distinguished playlist
        /// that GetPlaylists hides.
        /// </summary>
        public IPlayListInfo GetPlaylist(long id)
        {
            int i = 0;
            for (i = 0; i < m_playListInfoList.Count; i++)
            {
                if (id == m_playListInfoList[i].Id)
                {
                    return m_playListInfoList[i];
                }
            }
            return null;
        }
        public long[] GetPlaylistMedias(long id, MediaDBCategoryType category)
        {
            Loger.WriteLine("GetPlaylistMedias is run ", LogerLevel.Error);
            return GetPlaylistTracks(id, category);
        }
        /// <summary>
        /// Creates the playlist with a random id in m_itunesCDB only; m_playListInfoList picks it
        /// up when PerformSync reloads the playlists.
        /// </summary>
        public bool AddPlaylist(string title, out IPlayListInfo playlist, IProgress progress)
        {
            try
            {
                SuspendSync();
                long id = IOSUtils.GenerateRandomLongId();
                playlist = new PlayListBase(id, title, string.Empty, DateTime.Now, false, false, null, null);

                IPlayListInfo playlistInfo = playlist;
                if (m_itunesCDB != null)
                {
                    iTunesCDBHelper.AddPlayList(m_itunesCDB, playlistInfo);
                }
                return AppendOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB AddPlaylist() error is " + ex.Message, LogerLevel.Error);
                playlist = null;
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        public bool DeletePlaylist(long id, IProgress progress)
        {
            try
            {
                SuspendSync();
                if (m_itunesCDB != null)
                {
                    iTunesCDBHelper.DeletePlaylist(m_itunesCDB, id);
                }
                return AppendOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB DeletePlaylist() error is " + ex.Message, LogerLevel.Error);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        public bool EditPlaylist(long id, string title, IProgress progress)
        {
            try
            {
                SuspendSync();
                if (m_itunesCDB != null)
                {
                    bool bRet = iTunesCDBHelper.EditPlayList(m_itunesCDB, id, title);
                }
                return AppendOperation(progress);

            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB EditPlaylist() error is " + ex.Message, LogerLevel.Error);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        public bool AddMediaToPlaylist(long id, long mediaId, IProgress progress)
        {
            try
            {
                SuspendSync();
                if (m_itunesCDB != null)
                {
                    // The master playlist is skipped here, because uploads add tracks to it
                    // through AddMediaToDefaultPlaylist; the operation is queued either way.
                    if (!iTunesCDBHelper.IsMasterPlaylistPid(m_itunesCDB, id))
                    {
                        bool bRet = iTunesCDBHelper.AddMediaToPlayList(m_itunesCDB, id, mediaId);
                    }
                }
                return AppendOperation(progress);

            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB AddMediaToPlaylist() error is " + ex.Message, LogerLevel.Error);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        public bool RemoveMediaFromPlaylist(long id, long mediaId, IProgress progress)
        {
            try
            {
                SuspendSync();
                if (m_itunesCDB != null)
                {

                    iTunesCDBHelper.RemoveMediaFromPlaylist(m_itunesCDB, id, mediaId);

                }
                return AppendOperation(progress);

            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB RemoveMediaFromPlaylist() error is " + ex.Message, LogerLevel.Error);
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        /// <summary>
        /// Turns category flags into the raw media-kind codes that the database helpers filter on,
        /// e.g. Music | Podcast gives [1, 6, 4]. These codes are a subset of the values
        /// MediaCategoryToMediaType accepts; MusicVideo, for instance, contributes 32 and 35 while
        /// the reverse mapping accepts all of 32..63.
        /// </summary>
        private int[] GetCategoryMediaTypes(MediaDBCategoryType category)
        {
            List<int> ret = new List<int>();
            if ((category & MediaDBCategoryType.Music) == MediaDBCategoryType.Music)
            {
                ret.Add(1);
            }

            if ((category & MediaDBCategoryType.Movie) == MediaDBCategoryType.Movie)
            {
                ret.Add(2);
            }
            if ((category & MediaDBCategoryType.Podcast) == MediaDBCategoryType.Podcast)
            {
                ret.Add(6);
                ret.Add(4);
            }

            if ((category & MediaDBCategoryType.iTunesU) == MediaDBCategoryType.iTunesU)
            {
                ret.Add(16);
                ret.Add(2097154);
            }

            if ((category & MediaDBCategoryType.Audiobook) == MediaDBCategoryType.Audiobook)
            {
                ret.Add(8);
            }

            if ((category & MediaDBCategoryType.MusicVideo) == MediaDBCategoryType.MusicVideo)
            {
                ret.Add(32);
                ret.Add(35);
            }

            if ((category & MediaDBCategoryType.TVShow) == MediaDBCategoryType.TVShow)
            {
                ret.Add(64);
                ret.Add(66);
            }

            return ret.ToArray();
        }
        /// <summary>
        /// The first matching substring wins, so "nano6", "nano7" and "classic" are checked before
        /// plain "nano" or "video". A name containing "nano6" gets the full set including iTunesU,
        /// "nano3" gets the set without iTunesU, and "nano1" gets the three audio categories;
        /// anything unmatched gets Music only.
        /// </summary>
        public MediaDBCategoryType GetSupportCategory()
        {
            string strImproDeviceName = device_name_.ToLower();
            if (strImproDeviceName.Contains("shuffle") || strImproDeviceName.Contains("nano1") || strImproDeviceName.Contains("nano2"))
            {
                return MediaDBCategoryType.Music | MediaDBCategoryType.Audiobook | MediaDBCategoryType.Podcast;
            }
            if (strImproDeviceName.Contains("nano6") || strImproDeviceName.Contains("nano7") || strImproDeviceName.Contains("classic")
                )
            {
                return MediaDBCategoryType.Music | MediaDBCategoryType.Movie | MediaDBCategoryType.Audiobook
                    | MediaDBCategoryType.Podcast | MediaDBCategoryType.iTunesU | MediaDBCategoryType.MusicVideo
                    | MediaDBCategoryType.TVShow;
            }

            if (strImproDeviceName.Contains("nano") || strImproDeviceName.Contains("video"))
            {
                return MediaDBCategoryType.Music | MediaDBCategoryType.Movie | MediaDBCategoryType.Audiobook
                   | MediaDBCategoryType.Podcast | MediaDBCategoryType.MusicVideo
                   | MediaDBCategoryType.TVShow;
            }

            return MediaDBCategoryType.Music;
        }

        public bool Refresh(IProgress progress)
        {
            return Refresh(false, progress);
        }

        /// <summary>
        /// Re-copies the device databases, re-parses them, rebuilds the caches and then loads or
        /// creates the artwork database. A skipped or failed refresh reports Error through the
        /// progress; the early skip still returns true.
        /// </summary>
        public bool Refresh(bool forceRefresh, IProgress progress)
        {
            try
            {
                Loger.WriteLine("Refresh Media", LogerLevel.Error);
                StepsProgress stepsProgress = new StepsProgress(progress, 5);
                if (!CamDBHelper.DoProgress(progress, 30, 50))
                {
                    progress.SyncResult = SyncResult.Error;
                    progress.FireComplete();
                    return false;
                }
                // The reload is skipped when a non-forced call comes within REFRESH_PERIOD of the
                // last one (last at tick 10000, now 10300, 300 < 500), when edits are pending, or
                // while a copy is in progress. The tick is still updated, so repeated calls keep
                // extending the window.
                if ((!forceRefresh && Environment.TickCount - m_ntickTimeDB < REFRESH_PERIOD) || HasOperation || !m_bInitiTunesDBXmlOK)
                {
                    progress.SyncResult = SyncResult.Error;
                    progress.FireComplete();
                    m_ntickTimeDB = Environment.TickCount;
                    return true;
                }
                if (!CamDBHelper.DoProgress(progress, 60, 80))
                {
                    progress.SyncResult = SyncResult.Error;
                    progress.FireComplete();
                    return false;
                }
                bool bParseOK = false;
                bool bCopyOK = CopyDevMangeerFileToTmp();
                if (m_fileSystem.FileExists(m_strTempiTunesDB))
                {
                    ParseInfoPlistFile(out m_strParsediTunesDBXml);
                    // The previous database object is released before the second parse, because
                    // ParseInfoPlistFile has already replaced m_itunesCDB once.
                    if (m_itunesCDB != null)
                    {
                        m_itunesCDB.Release();
                        m_itunesCDB = null;
                    }
                    bParseOK = ParseCDB(out m_itunesCDB);
                    if (bParseOK)
                    {
                        Clear_devi_media();
                        LoadPlayListInfo();
                        // When the device has no tracks left, the mirrored artwork files named in
                        // correlationIDs are deleted from the local mirror folder.
                        if (m_iPodMediaList.Count <= 0 && correlationIDs != null && correlationIDs.Length > 1)
                        {
                            foreach (string correlationID in correlationIDs)
                            {
                                string strArtworkFile = Path.Combine(m_strDeviArtWorkPath, correlationID);
                                m_fileSystem.DeleteFile(strArtworkFile);
                            }
                        }
                    }
                }
                if (!bParseOK)
                {
                    Loger.WriteLine("MediaDB Refresh() parseCDB failed", LogerLevel.Error);
                    stepsProgress.SyncResult = SyncResult.Error;
                    stepsProgress.ErrorCode = 1;
                    stepsProgress.ErrorText = "MediaDatebase do not Exists";
                    stepsProgress.FinalComplete();
                    return false;
                }
                // The shuffle database is re-parsed only when a temp copy exists; a parse failure
                // fails the whole refresh.
                if (m_fileSystem.FileExists(m_strTempiTunesSD))
                {
                    bool bParseSD = ParseSD(out m_iTunesSD);
                    if (!bParseSD)
                    {
                        Loger.WriteLine("MediaDB Refresh() ParseSD failed", LogerLevel.Error);
                        stepsProgress.SyncResult = SyncResult.Error;
                        stepsProgress.ErrorCode = 1;
                        stepsProgress.ErrorText = "MediaDatebase iTunesSD do not Exists";
                        stepsProgress.FinalComplete();
                        return false;
                    }
                }
                if (nHashType < 128 || nHashType > 133)
                {
                    // A missing or empty device artwork database is replaced by a new one built
                    // for nHashType, written to the device and then copied to temp, so the read
                    // step below finds a file.
                    if (!m_fileSystem.FileExists(m_strDeviTunesDB) || IsFileEmptyOrInvalid(m_strDeviTunesDB))
                    {
                        if (m_ArtWork != null)
                        {
                            m_ArtWork.Release();
                        }
                        m_ArtWork = new IArtWork();
                        Loger.WriteLine("MediaDB Refresh() CreateArtwrokDB", LogerLevel.Error);
                        bool bCreated = ArtworkHelper.CreateArtwrokDB(m_ArtWork, nHashType);
                        if (bCreated)
                        {
                            if (!Directory.Exists(m_strDeviArtWorkDB))
                            {
                                DirectoryInfo arworkdir = Directory.CreateDirectory(m_strDeviArtWorkDB);
                            }
                            using (Stream stream = m_fileSystem.Open(m_strDeviTunesDB, OpenMode.WriteNew))
                            {
                                bool bWriteArt = ArtworkHelper.WriteArtworkDB(m_ArtWork, stream);
                            }
                            using (Stream stream = m_fileSystem.Open(m_strDeviTunesDB, OpenMode.ReadOnly))
                            {
                                bool bCopyArt = IOSFileManager.WriteStreamToFile(m_fileSystem, m_strTempArtWorkDBPath, stream);
                            }
                        }
                        else if (m_ArtWork != null)
                        {
                            m_ArtWork.Release();
                        }
                    }
                    if (m_fileSystem.FileExists(m_strTempArtWorkDBPath))
                    {
                        Loger.WriteLine("MediaDB Refresh() Read ArtwrokDB", LogerLevel.Error);
                        using (Stream stream = m_fileSystem.Open(m_strTempArtWorkDBPath, OpenMode.ReadOnly))
                        {
                            // Artwork files of 4 bytes or less are ignored. A parse result of 0
                            // enables artwork copy-back and writes the debug XML; any other result
                            // disables copy-back.
                            if (stream.Length > 4)
                            {
                                byte[] buf = new byte[stream.Length];
                                int iRet = stream.Read(buf, 0, (int)stream.Length);
                                if (m_ArtWork != null)
                                {
                                    m_ArtWork.Release();
                                }
                                m_ArtWork = new IArtWork();
                                int nParse = m_ArtWork.Parse(buf, buf.Length);
                                if (nParse == 0)
                                {
                                    m_bArtworkInit = true;
                                    ArtworkHelper.WriteArtworkDBXmlToLocal(buf, m_strTempArtWorkDBXMLPath);
                                }
                                else
                                {
                                    m_bArtworkInit = false;
                                }
                                if (!m_bCorrelationIDsLoaded)
                                {
                                    m_bCorrelationIDsLoaded = LoadCorrelationIDs();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB Refresh() read  failed is: " + ex.Message, LogerLevel.Error);
                progress.SyncResult = SyncResult.Error;
                progress.ErrorCode = 1;
                progress.ErrorText = "MediaDatebase  is doing";
                progress.FireComplete();
                return false;
            }
            m_ntickTimeDB = Environment.TickCount;
            if (progress != null)
            {
                progress.SyncResult = SyncResult.Success;
                progress.FireComplete();
            }
            return true;
        }

        /// <summary>
        /// Treats an empty path, a zero-length file, or any failure to open as empty or invalid.
        /// FileMode.Open without an access argument requests read-write access, so a file that
        /// cannot be opened for writing also counts as invalid.
        /// </summary>
        private bool IsFileEmptyOrInvalid(string strPath)
        {
            if (string.IsNullOrEmpty(strPath))
            {
                return true;
            }
            bool bEmpty = false;
            try
            {
                FileStream fs = new FileStream(strPath, FileMode.Open);
                if (fs.Length <= 0)
                {
                    bEmpty = true;
                }
                fs.Close();
            }
            catch (Exception)
            {
                bEmpty = true;
            }
            return bEmpty;
        }

        /// <summary>
        /// Must be paired with PerformSync; the public edit methods call it at entry and
        /// PerformSync in finally, so nested calls defer the flush to the outermost one.
        /// </summary>
        public void SuspendSync()
        {
            sync_level++;
            if (sync_level == 1)
            {
                Loger.WriteLine("SupendSync() syncLevel = 1", LogerLevel.Debug);
            }
        }
        private bool WriteMedifInfoToiTunesDb()
        {
            return true;
        }
        /// <summary>
        /// Rebuilds one smart, podcast or iTunesU playlist. An existing playlist is emptied from
        /// the last index down, so the indices still to be visited do not shift; a missing one is
        /// created. Podcast and iTunesU playlists are refilled with every cached track of that
        /// category. Other playlists get back the members read from the temp file, which still
        /// holds the last written membership.
        /// </summary>
        private void AddPodcastPlaylist(iPodPlayListInfo playlist)
        {
            long pid = playlist.Id;
            bool bret = false;
            if (iTunesCDBHelper.ExistPlaylist(m_itunesCDB, pid))
            {
                long playlistpids;
                int trackcount;
                if (m_itunesCDB.GetPlayListItemCount(pid, out trackcount) == 0)
                {
                    for (int ni = trackcount - 1; ni >= 0; ni--)
                    {
                        if (m_itunesCDB.GetPlayListItem(pid, ni, out playlistpids) == 0)
                        {
                            int bRet = m_itunesCDB.DelPlayListItem(pid, playlistpids);
                        }
                    }
                }
                bret = true;
            }
            else
            {
                bret = (
                (m_itunesCDB.AddPlayList(pid, 0, 0x18,
                (playlist.DistinguishedKind == DistinguishedKind.Podcast) ? 1 : 0, 0,
                0, 0, (int)playlist.DistinguishedKind,
                0, (int)IOSUtils.DateTimeTo1904(playlist.CreateTime), playlist.Title)
            ) == 0);
            }

            if (bret)
            {
                switch (playlist.DistinguishedKind)
                {
                    case DistinguishedKind.Podcast:
                        Media[] medias = GetMedias(MediaDBCategoryType.Podcast);
                        foreach (iPodMedia media in medias)
                        {
                            bool bok = iTunesCDBHelper.AddMediaToPlayList(m_itunesCDB, pid, media.Id);
                        }
                        break;
                    case DistinguishedKind.iTunesU:
                        foreach (iPodMedia media in GetMedias(MediaDBCategoryType.iTunesU))
                        {
                            bool bok = iTunesCDBHelper.AddMediaToPlayList(m_itunesCDB, pid, media.Id);
                        }
                        break;
                    default:
                        {
                            long[] mediapids = GetPlaylistMedias(pid, MediaDBCategoryType.All);
                            foreach (long mediapid in mediapids)
                            {
                                bool bok = iTunesCDBHelper.AddMediaToPlayList(m_itunesCDB, pid, mediapid);
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Decrements the batch depth; only the outermost call with queued work writes. Uploads run
        /// first: aborted ones become Cancel and their tracks leave the database and the cache,
        /// while the others are copied from position 0 in 1 MiB chunks. Then the shuffle database,
        /// playlists, artwork database and track database are written to temp and copied to the
        /// device.
        /// </summary>
        public void PerformSync()
        {
            if (sync_level > 0)
            {
                sync_level--;
                // With nothing queued, the outermost call ends without writing, so read-only
                // batches cost no device I/O.
                if (sync_level == 0 && HasOperation)
                {
                    try
                    {
                        foreach (UploadOperation operation in this.uploadOperations)
                        {
                            operation.Progress.SyncResult = SyncResult.Success;
                            if (operation.Progress.UserAbort)
                            {
                                operation.Progress.SyncResult = SyncResult.Cancel;
                                operation.Progress.ErrorText = string.Empty;
                                bool bRet = iTunesCDBHelper.DeleteiPodMedia(m_itunesCDB, operation.Id);
                                int indexabort = m_iPodMediaList.FindIndex(p => p.Id == operation.Id);
                                if (indexabort >= 0)
                                {
                                    m_iPodMediaList.RemoveAt(indexabort);
                                }
                            }
                            else
                            {
                                using (Stream stream = m_fileSystem.Open(operation.MediaPath, OpenMode.WriteNew))
                                {
                                    operation.Stream.Position = 0;
                                    StreamProcessCopyer copyer = new StreamProcessCopyer(
                                        operation.Stream, stream, operation.Progress, null, 1048576, false);
                                    copyer.Excute();
                                }
                            }

                        }
                        // Shuffle flushes clear m_bArtworkInit, and the shuffle database is
                        // written to temp before StoreMetaData copies it out.
                        if (m_bisshuffle)
                        {
                            m_bArtworkInit = false;
                            if (m_iTunesSD != null)
                            {
                                using (Stream stream = m_fileSystem.Open(m_strTempiTunesSD, OpenMode.WriteNew))
                                {
                                    bool bWriteSD = iTunesSDHelper.WriteiTunesSD(m_iTunesSD, stream);
                                }
                            }
                        }

                        if (m_itunesCDB != null)
                        {
                            LoadPlayListInfo();

                            // Iterates a copy of the freshly reloaded list, so playlists added
                            // earlier in the batch are rebuilt too.
                            foreach (iPodPlayListInfo playlist in m_playListInfoList.ToArray())
                            {
                                if (playlist.Smart || playlist.DistinguishedKind == DistinguishedKind.iTunesU ||
                                    playlist.DistinguishedKind == DistinguishedKind.Podcast)
                                {
                                    AddPodcastPlaylist(playlist);
                                }
                            }

                            if ((Loger.LogerLevel & LogerLevel.Debug) == LogerLevel.Debug)
                            {
                                using (FileStream fsTmpiTunesXml = new FileStream(m_strTempiTunesDBXMLPath,
                                    FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                                {
                                    iTunesCDBHelper.ReadCDBXMLContent(m_itunesCDB, fsTmpiTunesXml);
                                }
                            }
                            if (m_fileSystem.FileExists(m_strDeviTunesDB))
                            {
                                using (Stream stream = m_fileSystem.Open(m_strTempArtWorkDBPath, OpenMode.WriteNew))
                                {
                                    bool bWriteArt = ArtworkHelper.WriteArtworkDB(m_ArtWork, stream);
                                }
                            }
                            // The temp track database must be regenerated from m_itunesCDB before
                            // the copy, otherwise the device would receive the version from the
                            // previous flush.
                            bool bCreateOk = CreateNewiTunesDB(m_itunesCDB);
                            bool bCopyFilesOk = CopyDevMangeerFileToDev();
                            foreach (Operation operation in this.operations)
                            {
                                // Plain operations get Success or Error from the copy-back alone,
                                // while uploads keep their own Success or Cancel unless the copy
                                // failed.
                                operation.Progress.SyncResult = bCopyFilesOk == false ? SyncResult.Error : SyncResult.Success;
                                operation.Progress.FireComplete();
                            }
                            foreach (UploadOperation operation in this.uploadOperations)
                            {
                                operation.Progress.SyncResult = bCopyFilesOk == false ? SyncResult.Error : operation.Progress.SyncResult;
                                operation.Progress.FireComplete();
                            }
                            Loger.WriteLine("MediaDb Complete performSync()", LogerLevel.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("MediaDB performSync() error is :" + ex.Message, LogerLevel.Error);
                        foreach (Operation operation in this.operations)
                        {
                            operation.Progress.SyncResult = SyncResult.Error;
                            operation.Progress.FireComplete();
                        }
                        foreach (UploadOperation operation in this.uploadOperations)
                        {
                            operation.Progress.SyncResult = SyncResult.Error;
                            operation.Progress.FireComplete();
                        }
                    }
                    finally
                    {
                        // Both queues are cleared and thumbnails disposed even after an exception;
                        // the upload source streams are left open for their owners.
                        operations.Clear();
                        foreach (UploadOperation operation in this.uploadOperations)
                        {
                            if (operation.Thumbnail != null)
                            {
                                operation.Thumbnail.Dispose();
                            }
                        }
                        uploadOperations.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Both read hooks have empty bodies.
        /// </summary>
        public void BeginRead()
        {

        }

        public void EndRead()
        {

        }

        /// <summary>
        /// 刷机后需要创建新的DB文件
        /// </summary>
        private bool CreateNewiTunesDB(iTunesCDB itunesCDB)
        {
            try
            {
                // Serializes the given database over the temp track database file; nothing is
                // copied to the device here.
                using (Stream ss = m_fileSystem.Open(m_strTempiTunesDB, OpenMode.WriteNew))
                {
                    // With hash type 1, the stream is closed before CreateHash58iTunesDB reopens
                    // the file by path so it sees the complete file; the later Dispose from the
                    // using block after Close is harmless for a Stream.
                    if (nOldSupportHashType == 1)
                    {
                        iTunesCDBHelper.ReadCDBContent(itunesCDB, device_name_, m_strHashInfo, ss);
                        ss.Close();
                        iTunesCDBHelper.CreateHash58iTunesDB(m_strTempiTunesDB, m_strHashInfo);
                    }
                    else
                    {
                        iTunesCDBHelper.ReadCDBContent(itunesCDB, device_name_, m_strUID, ss);
                    }
                }


                return true;

            }
            catch (Exception ex)
            {
                Loger.WriteLine("MeidaDB CreateNewiTunesDB() error is: " + ex.Message, LogerLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Wraps StoreMetaData so an exception becomes a logged false.
        /// </summary>
        private bool CopyDevMangeerFileToDev()
        {
            bool bok = true;
            try
            {
                bok = StoreMetaData();
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MeidaDB CompleteOperationCopyFilesToDev() error is: " + ex.Message, LogerLevel.Error);
                bok = false;
            }
            return bok;
        }
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The body is empty; subclasses can override it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        /// <summary>
        /// Ids are random values, and the matching End methods return them unchanged as the fixed
        /// ids.
        /// </summary>
        public bool BeginAddMedia(out long mediaId, MediaDBCategoryType category)
        {
            mediaId = IOSUtils.GenerateRandomLongId();
            return true;
        }
        public bool EndAddMedia(long uploadId, MediaDBCategoryType category, out long fixedId)
        {
            fixedId = uploadId;
            return true;
        }
        public bool BeginAddPlaylist(out long id)
        {
            id = IOSUtils.GenerateRandomLongId();
            return true;
        }
        /// <summary>
        /// Same as the other AddPlaylist but uses the caller's id, typically obtained from
        /// BeginAddPlaylist.
        /// </summary>
        public bool AddPlaylist(long id, string title, out IPlayListInfo playlist, IProgress progress)
        {
            try
            {
                SuspendSync();
                playlist = new PlayListBase(id, title, string.Empty, DateTime.Now, false, false, null, null);
                IPlayListInfo playlistInfo = playlist;
                if (m_itunesCDB != null)
                {
                    bool bRet = iTunesCDBHelper.AddPlayList(m_itunesCDB, playlistInfo);
                }
                return AppendOperation(progress);
            }
            catch (Exception ex)
            {
                Loger.WriteLine("MediaDB AddPlaylist() error is " + ex.Message, LogerLevel.Error);
                playlist = null;
                return false;
            }
            finally
            {
                PerformSync();
            }
        }
        public bool EndAddPlaylist(long id, out long fixedId)
        {
            fixedId = id;
            return true;
        }
        /// <summary>
        /// Returns true with the artwork id for a podcast match and false for a match of another
        /// category or an empty cache; when no cached track has the id, it returns true with 0.
        /// </summary>
        private bool GetArtworkiPodPid(long id, out long artID)
        {
            artID = 0;
            int Count = m_iPodMediaList.Count;
            if (Count <= 0)
            {
                return false;
            }
            int i = 0;
            for (i = 0; i < Count; i++)
            {
                if (m_iPodMediaList[i].Id == id)
                {
                    if (m_iPodMediaList[i].Category == MediaDBCategoryType.Podcast)
                    {
                        artID = m_iPodMediaList[i].artworkId;
                    }
                    else
                    {
                        return false;
                    }
                    break;
                }
            }
            return true;
        }
        /// <summary>
        /// Requires a device artwork database, a successfully parsed artwork database and a
        /// finished copy. It then picks the item best fitting the requested size from the items for
        /// the id and streams it from the artwork file, trying up to three times with 200 ms
        /// pauses. Once the artwork file exists, the method reports Success and returns true after
        /// those attempts.
        /// </summary>
        public bool ReadArtwork(long id, Stream destStream, int height, int width, IProgress progress)
        {
            if (m_fileSystem.FileExists(m_strDeviTunesDB) == false)
            {
                progress.SyncResult = SyncResult.Error;
                progress.ErrorText = "UploadItem has Artwork is error";
                Loger.WriteLine(progress.ErrorText, LogerLevel.Error);
                progress.FireComplete();
                return false;
            }
            if (m_ArtWork == null || m_bArtworkInit == false || m_bInitiTunesDBXmlOK == false)
            {
                progress.SyncResult = SyncResult.Error;
                progress.ErrorText = "UploadItem has Artwork is error";
                Loger.WriteLine(progress.ErrorText, LogerLevel.Error);
                progress.FireComplete();
                return false;
            }
            int artworksize = 0;
            ArtworkItem[] artworkItemlist = ArtworkHelper.GetAtrworkItems(320, m_ArtWork, id, 0, m_strDeviArtWorkPath, out artworksize);
            if (artworkItemlist == null || artworkItemlist.Length == 0)
            {
                progress.SyncResult = SyncResult.Error;
                progress.ErrorText = "UploadItem has not Artwork";
                progress.FireComplete();
                return false;
            }

            bool bRet = false;
            ArtworkItem artItem = ArtworkHelper.GetProperArtWorkItem(width, height, artworkItemlist);
            if (artItem == null)
            {
                progress.SyncResult = SyncResult.Error;
                progress.ErrorText = "UploadItem has not Artwork";
                progress.FireComplete();
                return false;
            }
            if (m_fileSystem.FileExists(artItem.ArtworkFilePath))
            {
                for (int i = 0; i < 3; i++)
                {
                    using (Stream stream = m_fileSystem.Open(artItem.ArtworkFilePath, OpenMode.ReadOnly))
                    {

                        bRet = ArtworkHelper.ReadArtwork(artItem, stream, destStream, progress);
                    }
                    if (bRet)
                    {
                        break;
                    }
                    Thread.Sleep(200);
                }
                progress.SyncResult = SyncResult.Success;
                progress.FireComplete();
                return true;
            }
            return bRet;
        }

        /// <summary>
        /// Holds the caller's progress until PerformSync completes it with the batch's result.
        /// </summary>
        public class Operation
        {
            private IProgress _progress;
            public Operation(IProgress progress)
            {
                _progress = progress;
            }

            public IProgress Progress
            {
                get { return _progress; }
            }
        }

        public class MediaItemSort : SortableItem
        {
            private int _id;
            private string _name;

            public MediaItemSort()
            {

            }
            public MediaItemSort(int id, string name)
            {
                _id = id;
                _name = name;
            }
            public int Id
            {
                get { return _id; }
                set { _id = value; }
            }

            public string SortName
            {
                get { return _name; }
                set { _name = value; }
            }
        }

        /// <summary>
        /// Track record with the fields the device database needs beyond Media. The copy
        /// constructor copies only the base fields listed, so the iPod-specific fields and any base
        /// field not listed start at their defaults.
        /// </summary>
        public class iPodMedia : Media
        {

            public int artworkId = 0;
            public int artworksize = 0;
            public int audioformat = 0;

            public int discCount = 0;
            public int disc = 0;
            public string grouping;
            public string albumSort;
            public string artistSort;
            public string sortAlbumtAritist;
            public string composersSort;
            public string titleSort;
            public long AblumArtworkpid = 0;
            public int addorder;
            public iPodMedia(Media media)
            {
                this.Id = media.Id;
                this.Album = media.Album;
                this.AlbumArtist = media.AlbumArtist;
                this.Artist = media.Artist;
                this.Bitrate = media.Bitrate;
                this.Comments = media.Comments;
                this.Composer = media.Composer;
                this.AddedTime = media.AddedTime;
                this.Description = media.Description;
                this.Duration = media.Duration;
                this.FileSize = media.FileSize;
                this.Genre = media.Genre;
                this.MediaType = media.MediaType;
                this.Path = media.Path;
                this.PlayCountUser = media.PlayCountUser;
                this.Resolution = media.Resolution;
                this.SampleRate = media.SampleRate;
                this.Name = media.Name;
                this.TrackNumber = media.TrackNumber;
                this.Year = media.Year;
                this.Category = media.Category;
                this.ReleaseDate = media.ReleaseDate;
                this.DiscNumber = media.DiscNumber;
            }
            public iPodMedia()
            {

            }
        }

        /// <summary>
        /// Pending upload. PerformSync opens MediaPath on the device, rewinds Stream and copies it,
        /// and disposes Thumbnail when the batch ends.
        /// </summary>
        public class UploadOperation : Operation
        {
            private long mediaID;
            private string uid;
            private Stream Src;
            public StepsProgress stepsProgress;

            public UploadOperation(long id, string uid, string mediaPath, Stream srcStream, Bitmap thumbnail, IProgress progress)
                : base(progress)
            {
                mediaID = id;
                this.uid = uid;
                Src = srcStream;
                m_strMediaPath = mediaPath;
                m_updatethumbnail = thumbnail;
            }
            public long Id
            {
                get
                {
                    return mediaID;
                }
            }
            public string Uid
            {
                get
                {
                    return uid;
                }
            }
            private string m_strMediaPath;
            public string MediaPath
            {
                get
                {
                    return m_strMediaPath;
                }
            }
            public Stream Stream
            {
                get
                {
                    return Src;
                }
            }
            private Bitmap m_updatethumbnail;
            public Bitmap Thumbnail
            {
                get
                {
                    return m_updatethumbnail;
                }
            }
            private bool m_bUploadComplete = false;
            public bool UploadComplete
            {
                set
                {
                    m_bUploadComplete = value;
                }
                get
                {
                    return m_bUploadComplete;
                }
            }
        }

        /// <summary>
        /// Forwards every IProgress member to the wrapped progress. FireComplete completes the
        /// wrapped progress first and then raises this adapter's own Complete event.
        /// </summary>
        public class ProgressAdapter : IProgress, ITaskProgresser
        {
            IProgress progress;
            public ProgressAdapter(IProgress progress)
            {
                this.progress = progress;
            }

            #region IProgress Members

            public bool UserAbort
            {
                get { return this.progress.UserAbort; }
            }

            public object SyncRoot
            {
                get { return this.progress.SyncRoot; }
            }

            public string ErrorText
            {
                get
                {
                    return this.progress.ErrorText;
                }
                set
                {
                    this.progress.ErrorText = value;
                }
            }

            public int ErrorCode
            {
                get
                {
                    return this.progress.ErrorCode;
                }
                set
                {
                    this.progress.ErrorCode = value;
                }
            }

            public SyncResult SyncResult
            {
                get
                {
                    return this.progress.SyncResult;
                }
                set
                {
                    this.progress.SyncResult = value;
                }
            }
            #endregion
            #region ITaskProgresser Members
            public int ProgressPercentage
            {
                get { return this.progress.ProgressPercentage; }
            }

            public event EventHandler Complete;

            public void FireComplete()
            {
                this.progress.FireComplete();
                OnComplete(EventArgs.Empty);
            }

            public void OnProgress(int percent)
            {
                this.progress.OnProgress(percent);
            }
            protected virtual void OnComplete(EventArgs aEventArgs)
            {
                // Raised only when handlers are attached; otherwise completion affects only the
                // wrapped progress.
                if (this.Complete != null)
                    this.Complete(this, aEventArgs);
            }
            #endregion
        }
    }
}

/*
 * Reads a device photo library SQLite database and turns its album, asset and face rows into
 * folder, favorite-folder and photo records. The constructor opens a SqliteHelper connection and
 * calls InitSqls, which builds the version-dependent SQL strings that every query method later
 * runs. Rows land in the private row classes (AlbumInfo, PhotoInfo, FavoriteInfo and a few
 * one-field classes), and their Fill methods map them onto the public record types. Album-member
 * queries name join tables such as Z_{0}ASSETS from entity numbers, which InitPrimaryKeys reads
 * from Z_PRIMARYKEY on first use and keeps in fields. The database major version (thresholds 8, 9
 * and 10) decides which SQL runs, and many queries return null below their threshold.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

using System.Data.SQLite;
using System.Drawing;

using ZALRELIN.Common;
using ZALRELIN.Common.Data;

using ZALRELIN.Device;
using ZALRELIN.Device.Base.Photos;

namespace ZALRELIN.Device.IOS.Photos
{
    /// <summary>
    /// Holds one open connection plus the cached entity numbers for a single database file. Callers
    /// should dispose it so the connection is released.
    /// </summary>
    internal class PhotoDB5 : IPhotoDB, IDisposable 
    {
        /// <summary>
        /// Values of the ZKIND column of ZGENERICALBUM. The negative members are also produced by
        /// the synthetic summary queries; for example selectRecentlyDeletedAlbum returns -6 in its
        /// kind column so that Fill takes the RecentlyDeleted branch.
        /// </summary>
        public enum AlbumKind
        {
            None = 0,
            User = 2,
            Face = 15,//iOS8
            Camera = 1000,//iOS 6.12 [AlbumKindAllPhotos]
            VirtualCamera = 3999,//iOS 8.3
            Generic = 1550,
            Event = 1551,
            MyStream = 1500,
            SharedStream = 1505,
            PhotoLib = 1552,
            LastImport = 1603,
            RecentlyDeleted = -6,
            People = -12,
            DepthEffect = -14,
        }

        /// <summary>
        /// One row from an album query. The field names match the column aliases in the album SQL
        /// (id, uid, kind, photocount, title, keyphoto, keyphotouid, icloudstate, and subtype for
        /// the summary queries). The two Fill overloads turn the same row into either a top-level
        /// folder or a favorite folder.
        /// </summary>
        class AlbumInfo
        {
            [Obfuscation]
            public int id;
            /// <summary>
            /// Declared as Object because the UUID column can arrive as a byte array, a string or a
            /// Guid. ValueToGuidString normalises all three forms.
            /// </summary>
            [Obfuscation]
            public Object uid;
            [Obfuscation]
            public AlbumKind kind;
            /// <summary>
            /// Only the synthetic summary queries select a subtype column. Rows from the real album
            /// table keep None, so the favorite Fill sends them to the final default case of its
            /// subtype switch.
            /// </summary>
            [Obfuscation]
            public Kindsubtype subtype;
            [Obfuscation]
            public String title;
            /// <summary>
            /// Comes from ZCACHEDCOUNT for real albums and from count(*) or count(DISTINCT ...) for
            /// the summary rows. GetAlbums and GetVirtualFavoriteAlbums use it to drop empty
            /// albums.
            /// </summary>
            [Obfuscation]
            public int photocount;
            [Obfuscation]
            public int keyphoto;
            [Obfuscation]
            public object keyphotouid;
            /// <summary>
            /// Selected only by selectIOS8AlbumsSql. For older databases it stays 0, and a
            /// VirtualCamera album then gets the camera-roll fallback title.
            /// </summary>
            [Obfuscation]
            public int icloudstate;

            /// <summary>
            /// Maps an album row onto a top-level folder. Only Camera, VirtualCamera, SharedStream,
            /// MyStream, PhotoLib, RecentlyDeleted and People are marked Real. Every other kind
            /// becomes Virtual, and GetAlbums drops Virtual records, so those albums reach callers
            /// only through the favorite path.
            /// </summary>
            public void Fill(IOSPhotoFolderRecord record)
            {
                record.id = id;
                record.uid = ValueToGuidString(uid);
                record.title = title;
                record.keyPhotoId = ValueToGuidString(keyphotouid);
                switch(kind)
                {
                    case AlbumKind.VirtualCamera:
                       record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                        record.albumType = ZALRELIN.Device.AlbumType.Real;
                        // A zero cloud state gives the camera-roll text and any other value gives
                        // the all-photos text. Both branches pass the same localization key and
                        // differ only in the fallback string.
                        if (icloudstate == 0)
                        {
                            record.title = WUL.Localization.ML.GetText("INF_PhotoCameraRoll", "Camera Roll");
                        }
                        else
                        {
                            record.title = WUL.Localization.ML.GetText("INF_PhotoCameraRoll", "All Photos");
                        }
                        break;
                    case AlbumKind.Camera:
                        record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                        record.albumType = ZALRELIN.Device.AlbumType.Real;
                        record.title = WUL.Localization.ML.GetText("INF_PhotoCameraRoll", "Camera Roll");
                        break;
                    case AlbumKind.SharedStream:
                        record.category = ZALRELIN.Device.MediaFolderCategory.ShareStream;
                        record.albumType = ZALRELIN.Device.AlbumType.Real;
                        break;
                    case AlbumKind.MyStream:
                        record.category = ZALRELIN.Device.MediaFolderCategory.PhotoStream;
                        record.albumType = AlbumType.Real;
                        record.title = WUL.Localization.ML.GetText("INF_PhotoStream", "My Photo Stream");
                        break;
                    case AlbumKind.PhotoLib:
                        // The library folder always gets id 0, whatever primary key the row had.
                        record.id = 0;
                        record.category = MediaFolderCategory.PhotoLibrary;
                        record.albumType = AlbumType.Real;
                        record.title = WUL.Localization.ML.GetText("INF_PhotoLibrary", "Photo Libary");
                        break;
                    // The synthetic recently-deleted row receives a fresh random uid, so its uid
                    // changes between calls to GetAlbums, and the id is pinned to -6.
                    case AlbumKind.RecentlyDeleted:
                        record.id = -6;
                        record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
                        record.albumType = (ZALRELIN.Device.AlbumType.Real);
                        record.category = ZALRELIN.Device.MediaFolderCategory.RecentlyDeleted;
                        record.title = WUL.Localization.ML.GetText("INF_RecentlyDeleted","Recently Deleted");
                        break;
                    case AlbumKind.People:
                        record.id = -12;
                        record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
                        record.albumType = (ZALRELIN.Device.AlbumType.Real);
                        record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                        record.title = WUL.Localization.ML.GetText("INF_People", "People");
                        break;
                    // Kinds such as User, Generic, Event, Face and LastImport land here with no
                    // category. Because they are Virtual, GetAlbums filters them out.
                    default:
                        record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                        record.category = ZALRELIN.Device.MediaFolderCategory.None;
                        break;
                }
            }

            /// <summary>
            /// Maps an album row onto a favorite folder. Real albums are matched by kind first.
            /// When kind matches none of the listed cases, the subtype switch handles the summary
            /// rows from the virtual-album queries, replacing the placeholder id and uid they
            /// select with a fixed negative id and a fixed uid per subtype.
            /// </summary>
            public void Fill(FavoriteFolder.FolderRecord record)
            {
                record.id = id;
                record.uid = ValueToGuidString(uid);
                record.title = title;
                record.keyPhotoId = ValueToGuidString(keyphotouid);
                switch (kind)
                {
                    case AlbumKind.Generic:
                        record.category = MediaFolderCategory.PhotoLibrary;
                        record.subClass = ZALRELIN.Device.FavoriteSubClass.Albums;//common album
                        record.albumType = AlbumType.Virtual;
                        break;
                    case AlbumKind.Event:
                        record.category = MediaFolderCategory.PhotoLibrary;
                        record.subClass = ZALRELIN.Device.FavoriteSubClass.Event;//Event
                        record.albumType = AlbumType.Virtual;
                        break;
                    case AlbumKind.Face:
                        record.category = MediaFolderCategory.PhotoLibrary;
                        record.subClass = ZALRELIN.Device.FavoriteSubClass.Face;//String Face
                        record.albumType = AlbumType.Virtual;
                        break;
                    case AlbumKind.User:
                        record.category = MediaFolderCategory.Camera;
                        record.subClass = ZALRELIN.Device.FavoriteSubClass.None;
                        record.albumType = AlbumType.Virtual;
                        break;
                    case AlbumKind.LastImport:
                        // The LastImport folder gets a fixed uid in place of the album's own, so
                        // it stays the same across reads.
                        record.uid = "53CA8F81-666D-40D5-B492-4BA1F6B8F341";
                        record.subClass = ZALRELIN.Device.FavoriteSubClass.LastImport;//last import
                        record.albumType = AlbumType.Virtual;
                        record.category = MediaFolderCategory.Camera;
                        record.title = WUL.Localization.ML.GetText("INF_LastImport", "LastImport");
                        break;
                    // This path is reached by the summary rows, which select no kind column, and
                    // by real albums whose kind is outside the cases above.
                    default:
                        switch (subtype)
                        {
                            case Kindsubtype.DepthEffect:
                                record.id = -14;
                                record.uid = "695E1439-3C26-4d54-9AB3-488B86FED069";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.DepthEffect;
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_DepthEffect", "DepthEffect");
                                break;
                            // The row's id, the person's Z_PK, is kept here rather than replaced.
                            // QueryPhotos(FavoriteFolder) passes folder.IntId to QueryPeople as
                            // @folderid, so the id must stay the person key.
                            case Kindsubtype.People:
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.People;
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                // A person with no full name is titled from the face count. For
                                // example, a null title with photocount 5 gives "People5".
                                if (!String.IsNullOrEmpty(title))
                                {
                                    record.title = title;
                                }
                                else
                                {
                                    record.title = string.Format("People{0}", photocount);
                                }
                                break;
                            case Kindsubtype.Places:
                                record.id = -11;
                                record.uid = "13A4349C-0597-416c-8A82-043D83AB3A54";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.Places;
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_Places", "Places");//地點
                                break;
                            case Kindsubtype.Favorites:
                                record.id = -10;
                                record.uid = "F1792C63-3E10-44AB-8072-1387CD383467";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.Favorites;
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_Favorites", "Favorites");//收藏夾
                                break;
                            case Kindsubtype.Selfies:
                                record.id = -5;
                                record.uid = "97693223-2B08-4A95-B09F-8BDEFE113C07";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.Selfies;
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_Selfies", "Selfies");
                                break;
                            case Kindsubtype.Panoramas:
                                record.id = -1;
                                record.uid = "428B64AA-0D5A-4AA8-969B-A3F02DE1E0D6";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.Panoramas;//全景
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_Panoramas", "Panoramas");
                                break;
                            case Kindsubtype.Videos:
                                record.id = -7;
                                record.uid = "5E223119-2205-4EA4-A8DF-FDC4E330549D";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.Videos;
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_Videos", "Videos");
                                break;
                            case Kindsubtype.SloMo:
                                record.id = -3;
                                record.uid = "B9F97794-70FC-4C86-A0EA-355C7A7AFD4B";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.SloMo;
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_SloMo", "Slo-mo");
                                break;
                            case Kindsubtype.TimeLapse:
                                record.id = -4;
                                record.uid = "840F7216-F10E-4D47-9935-10AF08046573";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.TimeLapse;
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_TimeLapse", "Time-lapse");//延時攝影
                                break;

                            case Kindsubtype.Bursts:  //连拍
                                record.id = -8;
                                record.uid = "C2E905F4-18F4-40C2-BC13-5300BD648807";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.Bursts;
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_Bursts", "Bursts");
                                break;
                            case Kindsubtype.AllImport:  //全部导入
                                record.id = -9;
                                record.uid = "3F556EAE-B072-4055-B41E-BEDA118386C5";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.AllImport;
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_AllImport", "AllImport");
                                break;
                            case Kindsubtype.LivePhotos: 
                                record.id = -11;
                                record.uid = "41FB45A6-8AFA-4538-A24B-CB6EDBFFC8DC";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.LivePhotos;
                                record.albumType = AlbumType.Virtual;
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_LivePhotos", "LivePhotos");
                                break;
                            case Kindsubtype.Screenshots: //屏幕快照
                                record.id = -2;
                                record.uid = "72F0E12B-03EA-411E-A47A-1DD6FF834A02";
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.Screenshots;
                                record.albumType = (ZALRELIN.Device.AlbumType.Virtual);
                                record.category = ZALRELIN.Device.MediaFolderCategory.Camera;
                                record.title = WUL.Localization.ML.GetText("INF_Screenshot", "Screenshots");
                                break;
                            // Real albums with an unlisted kind and subtype None end here. They
                            // are marked Real with a random uid, and GetFolderRecords then
                            // discards them because it keeps only Virtual records.
                            default:
                                record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
                                record.albumType = (ZALRELIN.Device.AlbumType.Real);
                                record.category = ZALRELIN.Device.MediaFolderCategory.None;
                                record.subClass = ZALRELIN.Device.FavoriteSubClass.None;
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// A reduced row used to build favorite items. It needs only the asset key, UUID, saved
        /// asset type and, for virtual-album membership queries, the join table's order column.
        /// </summary>
        class FavoriteInfo
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public Object uid;
            [Obfuscation]
            public int order;
            [Obfuscation]
            public AssetType assetype;

            /// <summary>
            /// Each call creates a new random item id, so item ids are not stable between reads;
            /// mediaId carries the asset UUID. Import assets are grouped with Camera here.
            /// </summary>
            public void Fill(FavoriteItem.ItemRecord record)
            {
                record.id = GuidHelper.ToUUIDString(Guid.NewGuid());
                record.order = order;
                record.mediaId = ValueToGuidString(uid);
                switch (assetype)
                {
                    case AssetType.PhotoLib:
                        record.category = MediaFolderCategory.PhotoLibrary;
                        break;
                    case AssetType.None:
                    case AssetType.Camera:
                    case AssetType.Import:
                        record.category = MediaFolderCategory.Camera;
                        break;
                    case AssetType.MyStream:
                        record.category = MediaFolderCategory.PhotoStream;
                        break;
                    case AssetType.ShareStream:
                        record.category = MediaFolderCategory.ShareStream;
                        break;
                    case AssetType.iCloudCamera:
                        record.category = MediaFolderCategory.iCloudCamera;
                        break;
                    default:
                        record.category = MediaFolderCategory.PhotoLibrary;
                        break;
                }
            }
        }

        /// <summary>
        /// Values of the ZKIND asset column. selectCameraVideos filters on ZKIND = 1 for the same
        /// video value.
        /// </summary>
        enum AssetKind
        {
            Photo = 0,
            Video = 1
        }

        /// <summary>
        /// Values of ZSAVEDASSETTYPE. QueryPhotos binds 256 for the library folder and 0 for
        /// folders with no category. The camera query also accepts the value 1, which has no member
        /// here.
        /// </summary>
        enum AssetType
        {
            None = 0,
            MyStream = 2,
            Camera = 3,
            ShareStream = 4,
            Import = 5,
            iCloudCamera= 6,
            PhotoLib = 256
        }

        //ios9.1
        enum Kindsubtype
        {
            /// <summary>
            /// The positive members are stored ZKINDSUBTYPE values, and QueryPhotos(FavoriteFolder)
            /// passes 1, 2, 10, 101 and 102 to QueryCameraVirtualAlbumPhotos. The negative members
            /// are emitted only by the summary SQL; for example -7 comes from
            /// selectCameraBurstsAlbums and -8 from the all-import queries, so that Fill can pick
            /// the right case.
            /// </summary>
            None = 0,
            Selfies = -5,
            Panoramas = 1,
            Videos = -1,
            LivePhotos = 2,
            SloMo = 101,
            TimeLapse = 102,
            Bursts = -7,
            //ios 8.1 
            Screenshots = 10,
            AllImport = -8,
            LastImport = -9,
            //ios 9.1
            Favorites = -10,
            Places = -11,
            People = -12,
            DepthEffect = -14
        }
        /// <summary>
        /// Holds one distinct nonzero ZKINDSUBTYPE returned by selectCameraVirtualAlbumType.
        /// </summary>
        class CameraType
        {
            [Obfuscation]
            public int cameratype;
        }

        class PeopleID
        {
            [Obfuscation]
            public int pid;
        }

        /// <summary>
        /// Holds one distinct burst identifier (ZAVALANCHEUUID). QueryCameraBursts runs one member
        /// query per value.
        /// </summary>
        class CameraBurstsUUID
        {
            [Obfuscation]
            public string burstsuuid;
        }

        /// <summary>
        /// One row of Z_PRIMARYKEY: id is Z_ENT, name is Z_NAME and super is Z_SUPER.
        /// InitPrimaryKeys looks up rows by name and keeps their super values for building join
        /// table names.
        /// </summary>
        class PrimaryKey
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public string name;
            [Obfuscation]
            public int super;
            [Obfuscation]
            public int max;
        }

        /// <summary>
        /// One row of the photo queries. title, addeddbTime, isadjustments and favorite are
        /// selected only when the major version is 8 or higher, so on older databases they keep
        /// their defaults.
        /// </summary>
        class PhotoInfo
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public Object uid;
            [Obfuscation]
            public String title;
            [Obfuscation]
            public String filename;
            [Obfuscation]
            public String directory;
            [Obfuscation]
            public long filesize;
            [Obfuscation]
            public AssetKind kind;
            /// <summary>
            /// The three date fields are doubles because the SQL casts ZADDEDDATE, ZDATECREATED and
            /// ZMODIFICATIONDATE to double.
            /// </summary>
            [Obfuscation]
            public double addeddbTime;
            [Obfuscation]
            public double datecreated;
            [Obfuscation]
            public double datemodified;
            [Obfuscation]
            public AssetType assetype;
            [Obfuscation]
            public int thumbnailIndex;
            /// <summary>
            /// Raw location blob. Fill decodes it only when it is exactly 16 bytes long.
            /// </summary>
            [Obfuscation]
            public Byte[] locationdata;
            [Obfuscation]
            public int width;
            [Obfuscation]
            public int height;
            [Obfuscation]
            public int complete;
            [Obfuscation]
            public double duration;
            [Obfuscation]
            public string originalfilename;
            [Obfuscation]
            public int isadjustments;
            [Obfuscation]
            public int favorite;

            /// <summary>
            /// Copies a row into a photo record and derives the title, path, extension, storage
            /// medium, coordinates, media type and favorite flag.
            /// </summary>
            public void Fill(IOSPhotoRecord record)
            {
                record.id = id;
                record.uid = ValueToGuidString(uid);
                // The database title goes to syntitle. The check below reads record.title, not
                // this row's title, so an empty record title is filled from the file name; for
                // example IMG_0001.JPG becomes IMG_0001.
                record.syntitle = title;
                record.filename = filename;
                record.originalfilename = originalfilename;
                if (string.IsNullOrEmpty(record.title))
                {
                    record.title = UnixPath.GetFileNameWithoutExtension(filename);
                }
                // The relative path joins directory and file name. For example, directory DCIM/100
                // and IMG_0001.JPG give DCIM/100/IMG_0001.JPG.
                record.path = UnixPath.Combine(directory, filename);
                if (!string.IsNullOrEmpty(filename))
                {
                    record.extension = UnixPath.GetExtensionWithoutDot(filename);
                }
                //如果是iCloud 类型，现在认为是在本地内存中
                record.storeMedium = (ZALRELIN.Device.StoreMedium.InternalStorage);
                // Assets that are not library assets and whose path does not begin with DCIM are
                // marked OtherDCIM. Library assets stay InternalStorage whatever their path.
                if ((assetype != AssetType.PhotoLib) && !record.path.StartsWith("DCIM"))
                {
                    record.storeMedium = (ZALRELIN.Device.StoreMedium.OtherDCIM);
                }
                record.addeddbTime = addeddbTime;
                record.datecreated = datecreated;
                record.datemodified = datemodified;
                record.filesize = filesize;
                record.thumbnailindex = thumbnailIndex;
                record.resolution = new Size(width, height);
                record.duration = duration;
                // A 16-byte blob holds two doubles read by BitConverter in machine byte order:
                // latitude from bytes 0-7 and longitude from bytes 8-15. Any other length or a
                // null blob sets both to positive infinity, which stands for no location.
                if (locationdata != null && locationdata.Length == 16)
                {
                    record.latitude = BitConverter.ToDouble(locationdata, 0);
                    record.longitude = BitConverter.ToDouble(locationdata, 8);
                }
                else
                {
                    record.latitude = Double.PositiveInfinity;
                    record.longitude = Double.PositiveInfinity;
                }
                // A video-kind asset whose extension is JPG, compared case-insensitively, is still
                // reported as a photo. A kind other than Photo or Video leaves mediaType
                // untouched.
                switch (kind)
                {
                    case AssetKind.Video:
                        if (string.Equals(record.extension, "JPG", StringComparison.OrdinalIgnoreCase))
                        {
                            record.mediaType = MediaType.Photo;
                        }
                        else
                        {
                            record.mediaType = (MediaType.Video);
                        }
                        break;
                    case AssetKind.Photo:
                        record.mediaType = MediaType.Photo;
                        break;
                }
                // Any nonzero column value counts as true. The favorite flag is OR-ed into the
                // existing state, so other state bits are kept.
                record.isadjustments = (isadjustments != 0);
                if (favorite != 0)
                {
                    record.state |= IOSPhotoStates.PS_Favorites;
                }
            }

            /// <summary>
            /// Same category mapping as FavoriteInfo.Fill except that Import (5) falls to the
            /// default and becomes PhotoLibrary. No order is set because PhotoInfo has none.
            /// </summary>
            public void Fill(FavoriteItem.ItemRecord record)
            {
                record.id = GuidHelper.ToUUIDString(Guid.NewGuid());
                record.mediaId = ValueToGuidString(uid);
                switch (assetype)
                {
                    case AssetType.PhotoLib:
                        record.category = MediaFolderCategory.PhotoLibrary;
                        break;
                    case AssetType.None:
                    case AssetType.Camera:
                        record.category = MediaFolderCategory.Camera;
                        break;
                    case AssetType.MyStream:
                        record.category = MediaFolderCategory.PhotoStream;
                        break;
                    case AssetType.ShareStream:
                        record.category = MediaFolderCategory.ShareStream;
                        break;
                    case AssetType.iCloudCamera:
                        record.category = MediaFolderCategory.iCloudCamera;
                        break;
                    default:
                        record.category = MediaFolderCategory.PhotoLibrary;
                        break;
                }
            }
        }

        /// <summary>
        /// The major version selects the SQL variant: 8 enables trash filters and the newer
        /// columns, 9 enables selfies and live photos, and 10 enables people, places and depth
        /// effect.
        /// </summary>
        private Version dbVersion;
        /// <summary>
        /// Created in the constructor. GetCameraPhotos closes it and Dispose(true) disposes it.
        /// </summary>
        private ZALRELIN.Common.Data.SqliteHelper connection;
        private String dbPath;
        /// <summary>
        /// Stays null until InitPrimaryKeys succeeds, and doubles as the flag that stops the lookup
        /// from running again.
        /// </summary>
        private List<PrimaryKey> primaryKeys;
        private int albumsuper;
        /// <summary>
        /// Fills the {0} placeholder, as in Z_{0}ASSETS and Z_{0}ALBUMS. It is taken from the
        /// FaceAlbum entity, or from LegacyFaceAlbum when that row is absent, and stays 0 if
        /// neither exists.
        /// </summary>
        private int facealbumsuper;
        /// <summary>
        /// Fills the {1} placeholder, as in Z_{1}ASSETS and Z_FOK_{1}ASSETS. It is taken from the
        /// Asset entity row.
        /// </summary>
        private int assetsuper;

        /// <summary>
        /// InitSqls must run here because the instance SQL fields stay null until it does, and
        /// every query method reads them. The helper is configured with the UnixEpoch date format.
        /// </summary>
        public PhotoDB5(String dbPath, Version dbVersion)
        {
            //开始处理数据库 创建连接
            this.dbPath = dbPath;
            this.dbVersion = dbVersion;
            connection =
                new ZALRELIN.Common.Data.SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Unspecified);
            
            InitSqls(dbVersion);

        }

        /// <summary>
        /// The finalizer path passes false, so the connection, which may already have been
        /// finalized, is not touched.
        /// </summary>
        ~PhotoDB5()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            // Unregister object for finalization. 
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path releases the connection; a null connection is skipped.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && connection != null)
            {
                connection.Dispose();
            }
        }
        
        /// <summary>
        /// Id given to the placeholder library folder that GetAlbums adds when the database yields
        /// none.
        /// </summary>
        private const int PHOTOLIB_ID = -1;

        /// <summary>
        /// Fixed uids for the placeholder library and camera folders, so they do not change between
        /// reads.
        /// </summary>
        private readonly String LIBALBUM_GUID = "00000000-0000-0000-0000-000000000064";
        private readonly String CameraAlbumGUID = "00000000-0000-0000-0000-000000000063";
        #region  SQL
        /// <summary>
        /// Builds the SQL strings that depend on the version. Strings containing {0} and {1} are
        /// format templates that later receive the face-album and asset entity numbers, while
        /// @-names are bound as SQLite parameters at run time.
        /// </summary>
        private void InitSqls(Version version)
        {
            selectPhotoFieldsSql = "select DISTINCT asset.Z_PK as id, ZUUID as uid, ZKIND as kind, ZDIRECTORY as directory, ZFILENAME as filename, ZTHUMBNAILINDEX as thumbnailindex, cast(ZDATECREATED as double) as datecreated, cast(ZMODIFICATIONDATE as double) as datemodified, ZSAVEDASSETTYPE as assetype, ZCOMPLETE as complete, addasset.ZORIGINALFILESIZE as filesize, asset.ZLOCATIONDATA as locationdata, addasset.ZORIGINALWIDTH as width, addasset.ZORIGINALHEIGHT as height, ZDURATION as duration, ZORIGINALFILENAME as originalfilename ";
            // The newer schema columns are appended only for major version 8 and above. Older
            // databases do not get these columns, so the matching PhotoInfo fields keep their
            // defaults.
            if (version.Major >= 8)
            {
                selectPhotoFieldsSql += ", ZTITLE as title, cast(asset.ZADDEDDATE as double) as addeddbTime, ZHASADJUSTMENTS as isadjustments, ZFAVORITE as favorite ";
            }

            String selectPhotoFrom = 
                " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET ";

            // {0} is the trashed state: QueryLivePhotos passes 0 for camera photos and 1 for
            // recently deleted ones.
            selectLivePhotos = selectPhotoFieldsSql + selectPhotoFrom + " where ZKINDSUBTYPE = 2 and ZTRASHEDSTATE = {0} ";
            selectPhotosSql = selectPhotoFieldsSql + selectPhotoFrom;
            // @savedassettype is bound by QueryPhotos(PhotoFolder): 256 for the library folder and
            // 0 for folders with no category. Results follow the asset sort token.
            selectAlbumPhotosSql = selectPhotosSql + " where ZFILENAME is not null and  asset.ZSAVEDASSETTYPE = @savedassettype order by asset.ZSORTTOKEN ASC";

            // @id is bound as a string for major 8 and above and as a GuidHelper byte array below
            // that (see GetPhoto).
            selectPhotoByZUUIDSql = selectPhotosSql + " where ZFILENAME is not null and [ZUUID] = @id";

            // Album membership goes through a join table named from entity numbers. For example,
            // face-album 27 and asset 33 give Z_27ASSETS joined on Z_33ASSETS, filtered by
            // Z_27ALBUMS = @id and ordered by Z_FOK_33ASSETS.
            selectUserAlbumPhotosSql = selectPhotoFieldsSql + 
                " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET " + 
                " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and assets.Z_{0}ALBUMS = @id order by assets.Z_FOK_{1}ASSETS ASC";


            // Adds the trash column so the template below can exclude trashed assets.
            selectiOS8UserAlbumPhotoSql = selectPhotoFieldsSql + ", ZTRASHEDSTATE as deletestate " +
                " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET ";

            // The same membership query as the older one but limited to ZTRASHEDSTATE = 0.
            selectUserAlbumPhotosSqlIOS8 = selectiOS8UserAlbumPhotoSql +
                " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and ZTRASHEDSTATE = 0 and assets.Z_{0}ALBUMS = @id order by assets.Z_FOK_{1}ASSETS ASC ";

            // Camera photos are the saved asset types 0, 1, 3, 5 and 6. The join adds no filter,
            // and the DISTINCT in the select list collapses the duplicate rows it can produce when
            // an asset belongs to several albums.
            selectUserCameraPhotosSql_SE = selectPhotosSql +
                " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and " +
                "(asset.ZSAVEDASSETTYPE = 3 or asset.ZSAVEDASSETTYPE = 6 or asset.ZSAVEDASSETTYPE = 1 or asset.ZSAVEDASSETTYPE = 5 or asset.ZSAVEDASSETTYPE = 0) " +
                "order by asset.ZSORTTOKEN ASC";
            //use sortorken as insert order

            selectUserCameraPhotosSqlIOS8_SE = selectPhotosSql +
                " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and ZTRASHEDSTATE = 0 and " +
                "(asset.ZSAVEDASSETTYPE = 3 or asset.ZSAVEDASSETTYPE = 6 or asset.ZSAVEDASSETTYPE = 1 or asset.ZSAVEDASSETTYPE = 5 or asset.ZSAVEDASSETTYPE = 0) " +
                "order by asset.ZADDEDDATE ASC";//use addeddate as insert order

            // Trashed assets, newest trash date first. The string has no version check of its own;
            // its callers apply one where needed.
            selectRecentlyDeletedPhotos = selectPhotosSql + " where ZTRASHEDSTATE = 1 order by asset.ZTRASHEDDATE DESC";

            // Selects only what FavoriteInfo needs. The {1} placeholder also appears in the select
            // list, for the order column.
            String selectVirtualAlbumPhotosFields = "select DISTINCT asset.Z_PK as id, ZUUID as uid, ZSAVEDASSETTYPE as assetype, assets.Z_FOK_{1}ASSETS as [order] ";
            selectVirtualAlbumPhotosSql = selectVirtualAlbumPhotosFields + 
                " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET " + 
                " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and assets.Z_{0}ALBUMS = @id";
            // Ordered variant used by QueryVirtualAlbumPhotos so items keep the album's member
            // order.
            selectVirtualAlbumPhotosOrderSql = selectVirtualAlbumPhotosSql + " order by assets.Z_FOK_{1}ASSETS ASC";

            // Untrashed assets whose capture device column equals 1, matching the filter used to
            // count them in selectSelfiesAlbum.
            selectCameraSelfies = selectPhotosSql + 
                " where ZTRASHEDSTATE = 0 and addasset.ZCAMERACAPTUREDEVICE = 1 order by asset.ZSORTTOKEN ASC";

            selectCameraFavorites = selectPhotosSql +
                " where ZTRASHEDSTATE = 0 and ZFAVORITE=1 order by asset.ZSORTTOKEN ASC";

            // {0} is a stored ZKINDSUBTYPE value supplied by QueryCameraVirtualAlbumPhotos.
            selectCameraVirtualAlbumPhotos = selectPhotosSql +
                " where ZTRASHEDSTATE = 0  and ZKINDSUBTYPE = {0} order by asset.ZSORTTOKEN ASC";

            selectCameraVideos = selectPhotosSql +
                "  where  ZTRASHEDSTATE = 0 and ZKIND = 1 order by asset.ZSORTTOKEN ASC";
            // Bound once per burst identifier. The GROUP BY on ZAVALANCHEUUID folds each burst
            // into a single row, so QueryCameraBursts collects one entry per burst.
            selectCameraBursts = selectPhotosSql +
                " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK " +
                " where ZTRASHEDSTATE = 0 and ZAVALANCHEUUID = @burstsuuid group by ZAVALANCHEUUID order by asset.ZSORTTOKEN ASC";

            // The trash filter is added only from major version 8, in line with the two all-import
            // summary queries.
            selectCameraAllImport = selectPhotosSql +
                (version.Major >= 8 ? " where ZTRASHEDSTATE = 0 and addasset.ZIMPORTSESSIONID is not null" : " where addasset.ZIMPORTSESSIONID is not null");
                
            // The scalar subquery takes its first row, which is the non-null import session of the
            // highest Z_PK in ZADDITIONALASSETATTRIBUTES.
            selectCameraLastImport = selectPhotosSql +
                " where ZTRASHEDSTATE = 0 and addasset.ZIMPORTSESSIONID = (select ZIMPORTSESSIONID from ZADDITIONALASSETATTRIBUTES where ZIMPORTSESSIONID is not null " +
                " order by Z_PK desc)";

            // Assets with a non-null, nonzero location hash, the same condition used to count them
            // in selectPlaceAlbum.
            selectCameraPlaces = selectPhotosSql +
                " where ZTRASHEDSTATE = 0 and addasset.ZLOCATIONHASH != 0 and addasset.ZLOCATIONHASH is not null";

            // Assets that have at least one detected face assigned to the person bound as
            // @folderid.
            selectCameraPeople = selectPhotosSql +
                "where ZTRASHEDSTATE = 0 and asset.Z_PK in (select distinct ZASSET from ZDETECTEDFACE where ZPERSON = @folderid)";

            // Uses the same ZCUSTOMRENDEREDVALUE filter as selectDepthEffectAlbum, so the folder
            // count and its contents agree.
            selectDepthEffect = selectPhotosSql +
                " where ZTRASHEDSTATE = 0 and ZCUSTOMRENDEREDVALUE = 8";
        }

        // All
        private const String selectPrimaryKeySql =
            "select Z_ENT as id, Z_NAME as name, Z_MAX as max, Z_SUPER as super from Z_PRIMARYKEY";

        /// <summary>
        /// Counts every asset row, including trashed ones and rows without a file name.
        /// </summary>
        private const String selectPhotoCountSql = "select count(*) as count from ZGENERICASSET";

        // Albums
        private const String selectAlbumFieldsSql =
           "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, " +
           "album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid  ";

        /// <summary>
        /// Album list for databases below version 8. The left join leaves keyphotouid null when an
        /// album has no key asset.
        /// </summary>
        private const String selectAlbumsSql =

            "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, " +
            "album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid   from ZGENERICALBUM as album left join ZGENERICASSET as asset on album.ZKEYASSET=asset.Z_PK ";

        /// <summary>
        /// Album list for version 8 and above: adds the cloud state column and leaves out trashed
        /// albums.
        /// </summary>
        private const String selectIOS8AlbumsSql =
            "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, " +
            "album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid  , album.ZCLOUDLOCALSTATE as icloudstate  from ZGENERICALBUM as album left join ZGENERICASSET as asset on album.ZKEYASSET=asset.Z_PK " +
            " where album.ZTRASHEDSTATE = 0 ";

        // Photos
        private String selectPhotoFieldsSql;

        private const String selectPhotoFromSql = 
            " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET ";

        private String selectPhotosSql;
        private String selectAlbumPhotosSql;
        private String selectPhotoByZUUIDSql;
        private String selectUserAlbumPhotosSql;
        private String selectiOS8UserAlbumPhotoSql;
        private String selectUserAlbumPhotosSqlIOS8;
        private String selectUserCameraPhotosSql_SE;
        private String selectUserCameraPhotosSqlIOS8_SE;
        private String selectLivePhotos;
        private String selectRecentlyDeletedPhotos;
        

        //Camera VirtualAlbum
        private const String selectCameraVirtualAlbumType =
            "select DISTINCT ZKINDSUBTYPE as cameratype from ZGENERICASSET where ZKINDSUBTYPE != 0 and ZTRASHEDSTATE = 0 ";

        /// <summary>
        /// One summary row per subtype. The placeholder id 0 and uid are replaced by Fill according
        /// to subtype, and keyphotouid is the UUID of one of the aggregated rows.
        /// </summary>
        private const String selectCameraVirtualAlbums =
          "select 0 as id, '18B063AD-8852-46C3-AEC3-F591F3FDDC3D' as uid, ZKINDSUBTYPE as subtype, count(*) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET where  ZTRASHEDSTATE = 0 and ZKINDSUBTYPE = {0}";

        /// <summary>
        /// Summary for the Videos folder. subtype -1 selects the Videos case in Fill, and the count
        /// covers untrashed ZKIND = 1 assets that have an attributes row.
        /// </summary>
        private const String selectCameraVideosAlbums =
            "select -7 as id, '5E223119-2205-4EA4-A8DF-FDC4E330549D' as uid, -1 as subtype, count(*) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET  as a, ZADDITIONALASSETATTRIBUTES as b  where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and  ZKIND = 1";
        /// <summary>
        /// photocount here counts distinct bursts, not photos.
        /// </summary>
        private const String selectCameraBurstsAlbums =
            "select -8 as id, 'C2E905F4-18F4-40C2-BC13-5300BD648807' as uid, -7 as subtype, count(DISTINCT ZAVALANCHEUUID) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET where  ZTRASHEDSTATE = 0  and ZAVALANCHEUUID is not null";

        //find all phto with burstsid
        private const String selectCameraBurstsUUID = "select DISTINCT ZAVALANCHEUUID as burstsuuid from ZGENERICASSET WHERE  ZTRASHEDSTATE = 0 and  ZAVALANCHEUUID is not null";


        /// <summary>
        /// All-import summary without the trash filter, used below version 8; the next constant
        /// adds that filter.
        /// </summary>
        private const String selectCameraAllImportAlbums =
            "select -9 as id, '3F556EAE-B072-4055-B41E-BEDA118386C5' as uid, -8 as subtype, count(b.Z_PK) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b  where a.ZADDITIONALATTRIBUTES = b.Z_PK and b.ZIMPORTSESSIONID is not null";


        private const String selectCameraAllImportAlbums_8 =
           "select -9 as id, '3F556EAE-B072-4055-B41E-BEDA118386C5' as uid, -8 as subtype, count(b.Z_PK) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b  where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and b.ZIMPORTSESSIONID is not null";
        

        private const String selectCameraAlbumId = "select Z_PK from ZGENERICALBUM where ZKIND = 1000";

        private String selectVirtualAlbumPhotosSql;
        private String selectVirtualAlbumPhotosOrderSql;
        private String selectCameraVirtualAlbumPhotos;
        private String selectCameraSelfies;
        private String selectCameraFavorites;
        private String selectCameraVideos;
        private String selectCameraBursts;
        private String selectCameraAllImport;
        private String selectCameraLastImport;
        private string selectCameraPlaces;
        private string selectCameraPeople;
        private string selectDepthEffect;


        //people and places
        private const String selectPeopleAlbumId = "select distinct(ZPERSON) as pid from ZDETECTEDFACE as face left join ZPERSON as people on face.[ZPERSON] = people.Z_PK "
            + " where ((people.ZASSOCIATEDFACEGROUP is null and people.ZFACECOUNT > 0) " 
            +  " or (face.ZFACEGROUPBEINGKEYFACE is null and people.Z_PK in (select Z_PK from ZPERSON where ZFACECOUNT > 0 and ZKEYFACE is not null))) " 
            + " and face.[ZBLURSCORE] > 0 "
            + " order by people.[ZFACECOUNT] DESC";

        /// <summary>
        /// Summary for one person. The title comes from ZFULLNAME, and Fill falls back to a
        /// count-based title when it is empty. Because the filter is on the asset's trash state, a
        /// person whose faces all sit on trashed assets produces no row.
        /// </summary>
        private const String selectPeopleAlbum = "select people.Z_PK as id, people.[ZPERSONUUID] as uid, -12 as subtype, " +
            " people.ZFACECOUNT as photocount, " +
            " people.ZFULLNAME as title, 0 as keyphoto, asset.[ZUUID] as keyphotouid " + 
            " from ZPERSON as people left join ZDETECTEDFACE as face on people.[Z_PK] = face.ZPERSON "
            + " left join ZGENERICASSET as asset on face.[ZASSET] = asset.Z_PK "
            + " where  asset.ZTRASHEDSTATE = 0 And people.Z_PK = @id";

        /// <summary>
        /// Summary for the depth-effect folder; subtype -14 selects the DepthEffect case in Fill.
        /// </summary>
        private const String selectDepthEffectAlbum = "select -14 as id, '695E1439-3C26-4d54-9AB3-488B86FED069' as uid, -14 as subtype, count(*) as photocount, " +
            "'DepthEffect' as title, 0 as keyphoto, ZUUID as keyphotouid " + 
            " from ZGENERICASSET  as a, ZADDITIONALASSETATTRIBUTES as b " + 
            " where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and a.ZCUSTOMRENDEREDVALUE = 8";

        /// <summary>
        /// Summary for the places folder. Fill replaces the uid selected here with its own fixed
        /// Places uid.
        /// </summary>
        private const String selectPlaceAlbum = "select -11 as id, 'D1E81625-C464-4558-AA79-7BE6EDE70590' as uid, -11 as subtype, count(*) as photocount, " +
            "'Places' as title, 0 as keyphoto, ZUUID as keyphotouid " +
            " from ZGENERICASSET  as a, ZADDITIONALASSETATTRIBUTES as b "
            + " where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and b.ZLOCATIONHASH != 0 and b.ZLOCATIONHASH is not null";

        /// <summary>
        /// Selects -6 in the kind column rather than the subtype column, so
        /// AlbumInfo.Fill(IOSPhotoFolderRecord) takes its RecentlyDeleted branch.
        /// </summary>
        private const String selectRecentlyDeletedAlbum = "select -6 as id, '34626B4F-FE67-4249-B054-DD5C920EBA95' as uid, -6 as kind, count(*) as photocount, " +
            "'Recently Deleted' as title, -6 as keyphoto, ZUUID as keyphotouid " +
            " from ZGENERICASSET  as a, ZADDITIONALASSETATTRIBUTES as b  where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 1 ";

        /// <summary>
        /// Selfies are counted by the same capture-device condition that selectCameraSelfies lists.
        /// </summary>
        private const String selectSelfiesAlbum = "select -5 as id, '97693223-2B08-4A95-B09F-8BDEFE113C07' as uid, -5 as subtype, count(*) as photocount, " +
            "'Selfies' as title, -5 as keyphoto, ZUUID as keyphotouid " +
            " from ZGENERICASSET, ZADDITIONALASSETATTRIBUTES where ZGENERICASSET.ZADDITIONALATTRIBUTES = ZADDITIONALASSETATTRIBUTES.[Z_PK] " +
            " and  ZTRASHEDSTATE = 0 " +
            " and ZADDITIONALASSETATTRIBUTES.ZCAMERACAPTUREDEVICE = 1";

        /// <summary>
        /// Counts untrashed assets flagged as favorites.
        /// </summary>
        private const String selectFavoritesAlbum = "select -10 as id, 'F1792C63-3E10-44AB-8072-1387CD383467' as uid, -10 as subtype, count(*) as photocount, " +
        "'Favorites' as title, 0 as keyphoto, ZUUID as keyphotouid " +
        " from ZGENERICASSET where ZTRASHEDSTATE = 0 and ZFAVORITE=1";
        #endregion

        #region Primary Key
        /// <summary>
        /// Loads the entity numbers once per instance. It does nothing while the file is missing,
        /// and then the super fields stay 0. Until the load succeeds primaryKeys stays null, so the
        /// next query method tries again.
        /// </summary>
        private void InitPrimaryKeys()
        {
            if (Exists && primaryKeys == null)
            {
                primaryKeys = GetPrimayKeys();

                // Names are matched ignoring case under the current culture. A missing entity
                // leaves its field at its previous value, 0 on first load.
                PrimaryKey key = primaryKeys.Find(IsAlbumKey);
                if (key != null)
                {
                    albumsuper = key.super;
                }
                key = primaryKeys.Find(IsFaceAlbumKey);
                if (key != null)
                {
                    facealbumsuper = key.super;
                }
                else
                {
                    key = primaryKeys.Find(IsLegacyFaceAlbumKey);
                    if (key != null)
                    {
                        facealbumsuper = key.super;
                    }
                }

                key = primaryKeys.Find(IsAssetKey);
                if (key != null)
                {
                    assetsuper = key.super;
                }
            }
        }

        private bool IsAlbumKey(PrimaryKey key)
        {
            return String.Equals(key.name, "Album", StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsFaceAlbumKey(PrimaryKey key)
        {
            return String.Equals(key.name, "FaceAlbum", StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsLegacyFaceAlbumKey(PrimaryKey key)
        {
            return String.Equals(key.name, "LegacyFaceAlbum", StringComparison.CurrentCultureIgnoreCase);
        }


        private bool IsAssetKey(PrimaryKey key)
        {
            return String.Equals(key.name, "Asset", StringComparison.CurrentCultureIgnoreCase);
        }
        #endregion

        #region IPhotoDB impl

        /// <summary>
        /// Checks the file system on every read and does not cache the result.
        /// </summary>
        public bool Exists
        {
            get
            {
                return File.Exists(dbPath);
            }
        }

        /// <summary>
        /// Converts whatever scalar the count query returns to an int.
        /// </summary>
        public int GetPhotoCount()
        {
            return Convert.ToInt32(connection.ExecuteScalar(selectPhotoCountSql));
        }

        /// <summary>
        /// Any lookup failure yields PhotoLib (see QueryAlbumKind).
        /// </summary>
        public AlbumKind  GetAlbumKind(string uid)
        {
            return QueryAlbumKind(uid);
        }

        /// <summary>
        /// Builds the top-level folder list. Real album rows plus the recently-deleted summary are
        /// filled, non-Real and empty-untitled records are dropped, only the first camera-kind and
        /// first library-kind album are kept, placeholders cover a missing camera or library
        /// folder, and the camera folder is put first.
        /// </summary>
        public IList<IOSPhotoFolderRecord> GetAlbums()
        {
            List<IOSPhotoFolderRecord> list = new List<IOSPhotoFolderRecord>();
            IOSPhotoFolderRecord cameraFolder = null;
            IOSPhotoFolderRecord photoLibFolder = null;
            IList<AlbumInfo> albumInfos = QueryAlbums();
            // Below version 8 this returns null and nothing is appended.
            AlbumInfo info = QueryRecentlyDeletedAlbums();
            if(info != null)
            {
                albumInfos.Add(info);
            }
            foreach (AlbumInfo albumInfo in albumInfos)
            {
                try
                {
                    IOSPhotoFolderRecord record = new IOSPhotoFolderRecord();
                    albumInfo.Fill(record);
                    switch (albumInfo.kind)
                    {
                        case AlbumKind.People:
                            if (string.IsNullOrEmpty(record.title))
                            {
                                record.title = WUL.Localization.ML.GetText("INF_People", "People");
                            }
                            break;
                        case AlbumKind.RecentlyDeleted:
                            // A zero count skips the folder before any title is set, so it is
                            // never added.
                            if (albumInfo.photocount == 0) //下载图片无数据时，不能显示
                            {
                                continue;
                            }
                            if (string.IsNullOrEmpty(record.title))
                            {
                                record.title = WUL.Localization.ML.GetText("INF_RecentlyDeleted", "Recently Deleted");
                            }
                            break;
                        case AlbumKind.Camera:
                        case AlbumKind.VirtualCamera:
                            // Only the first Camera or VirtualCamera album is kept, and later ones
                            // are skipped.
                            if (cameraFolder != null)
                            {
                                continue;
                            }
                            cameraFolder = record;
                            break;
                        case AlbumKind.PhotoLib:
                            // Only the first PhotoLib album is kept, and it becomes the one the
                            // placeholder logic checks.
                            if (photoLibFolder != null)
                            {
                                continue;
                            }
                            if (string.IsNullOrEmpty(record.title))
                            {
                                record.title = WUL.Localization.ML.GetText("INF_PhotoLibrary", "Photo Library");
                            }
                            photoLibFolder = record;
                            break;
                    }
                    // Anything Fill marked Virtual, meaning every kind outside its Real list,
                    // stops here.
                    if (record.albumType != AlbumType.Real) continue;
                    // A record is kept if it has a title or a nonzero count, so an untitled empty
                    // album is dropped.
                    if (!String.IsNullOrEmpty(record.title) || albumInfo.photocount != 0)
                    {
                        list.Add(record);
                    }
                }
                catch (Exception e)
                {
                    ZALRELIN.Common.Loger.WriteLine(string.Format("Parse Album {0} Error: ", albumInfo.title), e);
                }
            }

            // With no library album, a placeholder with PHOTOLIB_ID and LIBALBUM_GUID is inserted,
            // at index 1 when a camera folder was found and at index 0 otherwise.
            if (photoLibFolder == null)
            {
                //add photolibfolder
                photoLibFolder = new IOSPhotoFolderRecord(PHOTOLIB_ID, LIBALBUM_GUID,
                    WUL.Localization.ML.GetText("INF_PhotoLibrary", "Photo Library"),
                    ZALRELIN.Device.MediaFolderCategory.PhotoLibrary, ZALRELIN.Device.AlbumType.Real);
                if (cameraFolder != null)
                {
                    list.Insert(1, photoLibFolder);
                }
                else
                {
                    list.Insert(0, photoLibFolder);
                }
            }

            // With no camera album, a camera placeholder with id -2 and CameraAlbumGUID goes to
            // index 0. The photoLibFolder variable is reused for it.
            if (cameraFolder == null)
            {
                // insert album virtual for pushphoto
                photoLibFolder = new IOSPhotoFolderRecord(-2, CameraAlbumGUID,
                    WUL.Localization.ML.GetText("INF_PhotoCameraRoll", "Camera Roll"), 
                    ZALRELIN.Device.MediaFolderCategory.Camera,ZALRELIN.Device.AlbumType.Real);
                list.Insert(0, photoLibFolder);
            }
            else
            {
                // When a real camera folder exists, it is moved to index 0 unless it is already
                // there.
                if (list.Count > 1 && !ReferenceEquals(list[0], cameraFolder))
                {
                    //move camerafolder to list[0]
                    list.Remove(cameraFolder);
                    list.Insert(0, cameraFolder);
                }
            }
            return list;
        }
        

    /// <summary>
    /// Turns album rows into favorite folders and keeps only those Fill marks Virtual. Null entries
    /// are skipped, and a row whose Fill throws is logged and skipped.
    /// </summary>
    private IList<FavoriteFolder.FolderRecord> GetFolderRecords(List<AlbumInfo> albums)
        {
            List<FavoriteFolder.FolderRecord> recordList = new List<FavoriteFolder.FolderRecord>();
            foreach (AlbumInfo albumInfo in albums)
            {
                if (albumInfo == null)
                {
                    continue;
                }
                try
                {
                    FavoriteFolder.FolderRecord record = new FavoriteFolder.FolderRecord();
                    albumInfo.Fill(record);
                    if (record.albumType == AlbumType.Virtual)
                    {
                        // A row is dropped only when its kind is LastImport or DepthEffect and its
                        // count is 0; every other Virtual record is kept even if empty.
                        if ((albumInfo.kind != AlbumKind.LastImport && albumInfo.kind != AlbumKind.DepthEffect) || albumInfo.photocount != 0)
                        {
                            recordList.Add(record);
                        }
                    }
                }
                catch (Exception e)
                {
                    ZALRELIN.Common.Loger.WriteLine("Parse Favorite Album  Error: ", e);
                }
            }
            return recordList;
        }

        /// <summary>
        /// Collects the synthetic favorite folders in a fixed order: favorites, selfies, videos,
        /// bursts, the per-subtype folders, all import, places, people and depth effect. The first
        /// group is added only with a positive count, while places, people and depth effect are
        /// added whenever a row came back. Each query returns null below its version threshold.
        /// </summary>
        private IList<FavoriteFolder.FolderRecord> GetVirtualFavoriteAlbums()
        {
            List<AlbumInfo> recordList = new List<AlbumInfo>();
            AlbumInfo info = QueryFavoritesAlbum();
            if (info != null && info.photocount > 0)
            {
                recordList.Add(info);
            }
            info = QuerySelfiesAlbum();
            if (info != null && info.photocount > 0)
            {
                recordList.Add(info);
            }
            info = QueryCameraVideosAlbum();
            if (info != null && info.photocount > 0)
            {
                recordList.Add(info);
            }
            info = QueryCameraBurstsAlbum();
            if (info != null && info.photocount > 0)
            {
                recordList.Add(info);
            }

            // Null below version 8 or when no asset has a nonzero subtype.
            IList<AlbumInfo> list = QueryCameraVirtualAlbums();
            if (list != null)
            {
                foreach (AlbumInfo albumInfo in list)
                {
                    if (albumInfo.photocount > 0)
                    {
                        recordList.Add(albumInfo);
                    }
                }
            }

            info = QueryCameraAllImportAlbum();
            if (info != null && info.photocount > 0)
            {
                recordList.Add(info);
            }
            info = QueryPlacesAlbum();
            if (info != null)
            {
                recordList.Add(info);
            }
            IList<AlbumInfo> peoplelist = QueryPeopleAlbum();
            if (peoplelist != null)
            {
                foreach (AlbumInfo albumInfo in peoplelist)
                {
                    recordList.Add(albumInfo);
                }
            }
            info = QueryDepthEffectAlbum();
            if (info != null)
            {
                recordList.Add(info);
            }
            return GetFolderRecords(recordList);
        }


        /// <summary>
        /// Returns the synthetic folders first, then the real albums. Of the real albums only those
        /// Fill marks Virtual survive GetFolderRecords, such as User, Generic, Event, Face and
        /// LastImport kinds.
        /// </summary>
        public IList<FavoriteFolder.FolderRecord> GetFavoriteAlbums()
        {
            List<FavoriteFolder.FolderRecord> recordList = new List<FavoriteFolder.FolderRecord>();
            List<AlbumInfo> albumInfos = new List<AlbumInfo>();
            albumInfos.AddRange(this.QueryAlbums());
            recordList.AddRange(GetVirtualFavoriteAlbums());
            recordList.AddRange(GetFolderRecords(albumInfos));
            return recordList;
        }

        /// <summary>
        /// Fills a record for every row of the folder's query and logs rows that fail. For major
        /// version 9 and above, camera and recently-deleted folders then get a live-photo pass over
        /// the whole list.
        /// </summary>
        public IList<IOSPhotoRecord> GetPhotos(PhotoFolder folder)
        {
            List<IOSPhotoRecord> recordList = new List<IOSPhotoRecord>();
            IList<PhotoInfo> photoInfos = QueryPhotos(folder);
            foreach (PhotoInfo photoInfo in photoInfos)
            {
                try
                {
                    IOSPhotoRecord record = new IOSPhotoRecord();
                    photoInfo.Fill(record);
                    if (folder.Category == MediaFolderCategory.RecentlyDeleted)
                    {
                        // Records shown in the recently-deleted folder never carry the Edited
                        // attribute.
                        if ((record.attrs & MediaAttributes.Edited) == MediaAttributes.Edited)
                        {
                            record.attrs &= (~MediaAttributes.Edited);
                        }
                    }

                    recordList.Add(record);
                }
                catch (Exception e)
                {
                    ZALRELIN.Common.Loger.WriteLine(string.Format("Parse Photo {0} Error: ", photoInfo.title), e);
                }
            }
            // The trash state passed to GetLivePhotos matches the folder: false for camera photos
            // and true for recently deleted ones.
            if (folder.Category == MediaFolderCategory.Camera && dbVersion.Major >= 9)
            {
                GetLivePhotos(recordList, false);
            }
            if (folder.Category == MediaFolderCategory.RecentlyDeleted && dbVersion.Major >= 9)
            {
                GetLivePhotos(recordList, true);
            }
            return recordList;
        }

        /// <summary>
        /// Converts the favorite folder's rows to items in query order. A row whose Fill throws is
        /// logged with its uid and skipped.
        /// </summary>
        public IList<FavoriteItem.ItemRecord> GetPhotos(FavoriteFolder folder)
        {
            List<FavoriteItem.ItemRecord> recordList = new List<FavoriteItem.ItemRecord>();
            IList<FavoriteInfo> photoInfos = QueryPhotos(folder);
            foreach (FavoriteInfo photoInfo in photoInfos)
            {
                try
                {
                    FavoriteItem.ItemRecord record = new FavoriteItem.ItemRecord();
                    photoInfo.Fill(record);
                    recordList.Add(record);
                }
                catch (Exception e)
                {
                    ZALRELIN.Common.Loger.WriteLine(string.Format("Parse Photo {0} Error: ", photoInfo.uid), e);
                }
            }
            return recordList;
        }

        public IOSPhotoRecord GetPhoto(string uid)
        {
            Object obj;
            // The UUID column is matched as text for major 8 and above and as the GuidHelper byte
            // form below that. The parameter must match the stored type for the comparison to find
            // the row.
            if (dbVersion.Major >= 8)
            {
                obj = uid;
            }
            else
            {
                obj = GuidHelper.GetBytes(uid);
            }
            List<PhotoInfo> photos = connection.ExecuteDataList<PhotoInfo>(selectPhotoByZUUIDSql,
                new SQLiteParameter("@id", obj));
            // Only the first matching row is used, and null is returned when there is none.
            if (photos != null && photos.Count > 0)
            {
                IOSPhotoRecord record = new IOSPhotoRecord();
                photos[0].Fill(record);
                return record;
            }
            else
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Marks records that have a paired movie. Each live-photo row is matched to a record in
        /// list by asset id, and the paired path and name come from swapping the extension; for
        /// example DCIM/100/IMG_0001.JPG gives DCIM/100/IMG_0001.MOV. Rows with no matching record
        /// are ignored.
        /// </summary>
        private void GetLivePhotos(List<IOSPhotoRecord> list, bool isdelete)
        {
            IList<PhotoInfo> photoInfos = QueryLivePhotos(isdelete);
            if (photoInfos != null)
            {
                foreach (PhotoInfo photoInfo in photoInfos)
                {
                    IOSPhotoRecord record = FindLiveRecord(list, photoInfo.id);
                    if (record != null)
                    {
                        record.IsLivePhoto = true;
                        record.LivePhotoPath = System.IO.UnixPath.ChangeExtension(record.path,".MOV");
                        record.LivePhotoName = System.IO.UnixPath.ChangeExtension(record.filename,".MOV");
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first record with the given id, or null for a null or
        /// empty list.
        /// </summary>
        private IOSPhotoRecord FindLiveRecord(List<IOSPhotoRecord> list, int id)
        {
            if (list != null && list.Count > 0)
            {
                foreach (IOSPhotoRecord record in list)
                {
                    if (record.id == id)
                    {
                        return record;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the distinct nonzero subtypes, then runs one summary query per subtype. Returns
        /// null below version 8 or when no subtype is found. A subtype that Fill does not list ends
        /// up Real and is later dropped by GetFolderRecords.
        /// </summary>
        private IList<AlbumInfo> QueryCameraVirtualAlbums()
        {
            if (dbVersion.Major >=8)
            {
                List<CameraType> list = connection.ExecuteDataList<CameraType>(selectCameraVirtualAlbumType);
                if (list != null && list.Count > 0)
                {
                    List<AlbumInfo> templist = new List<AlbumInfo>();
                    foreach (var camerType in list)
                    {
                        string albumsql = string.Format(selectCameraVirtualAlbums, camerType.cameratype);
                        templist.AddRange(connection.ExecuteDataList<AlbumInfo>(albumsql));
                    }
                    return templist;
                }
            }
            return null;
        }

         private AlbumInfo QueryCameraBurstsAlbum()
        {
            if (dbVersion.Major >= 8)
            {
                return connection.ExecuteDataItem<AlbumInfo>(selectCameraBurstsAlbums);
            }
            return null;
        }

        private AlbumInfo QueryCameraVideosAlbum()
        {
            if (dbVersion.Major >= 8)
            {
                return connection.ExecuteDataItem<AlbumInfo>(selectCameraVideosAlbums);
            }
            return null;
        }

        private AlbumInfo QueryFavoritesAlbum()
        {
            if (dbVersion.Major >= 8)
            {
                return connection.ExecuteDataItem<AlbumInfo>(selectFavoritesAlbum);
            }
            return null;
        }

        /// <summary>
        /// Selfies need major version 9, while favorites, videos and bursts need 8.
        /// </summary>
        private AlbumInfo QuerySelfiesAlbum()
        {
            if (dbVersion.Major >= 9)
            {
                return connection.ExecuteDataItem<AlbumInfo>(selectSelfiesAlbum);
            }
            return null;
        }

        /// <summary>
        /// Runs the person summary once per key in the id query's order, which is face count
        /// descending. Persons whose summary returns no row are skipped, and null is returned below
        /// version 10 or when no person qualifies.
        /// </summary>
        private IList<AlbumInfo> QueryPeopleAlbum()
        {
            if (dbVersion.Major >= 10)
            {
                List<PeopleID> people = connection.ExecuteDataList<PeopleID>(selectPeopleAlbumId);
                if (people != null && people.Count > 0)
                {
                    List<AlbumInfo> templist = new List<AlbumInfo>();
                    foreach (var temp in people)
                    {
                        AlbumInfo info = connection.ExecuteDataItem<AlbumInfo>(selectPeopleAlbum, new SQLiteParameter("@id", temp.pid));
                        if(info != null)
                        {
                            templist.Add(info);
                        }
                    }
                    return templist;
                }
            }
            return null;
        }

        private AlbumInfo QueryDepthEffectAlbum()
        {
            if (dbVersion.Major >= 10)
            {
                return connection.ExecuteDataItem<AlbumInfo>(selectDepthEffectAlbum);
            }
            return null;
        }

        private AlbumInfo QueryPlacesAlbum()
        {
            if (dbVersion.Major >= 10)
            {
                return connection.ExecuteDataItem<AlbumInfo>(selectPlaceAlbum);
            }
            return null;
        }

        /// <summary>
        /// Supplies the synthetic recently-deleted row that GetAlbums appends.
        /// </summary>
        private AlbumInfo QueryRecentlyDeletedAlbums()
        {
            if (dbVersion.Major >= 8)
            {
                return connection.ExecuteDataItem<AlbumInfo>(selectRecentlyDeletedAlbum);
            }
            return null;
        }

        /// <summary>
        /// Picks the trash-filtered variant for version 8 and above. Any exception, including one
        /// from InitPrimaryKeys, is logged and turns into null, so GetVirtualFavoriteAlbums just
        /// omits the folder.
        /// </summary>
        private AlbumInfo QueryCameraAllImportAlbum()
        {
            try
            {
                InitPrimaryKeys();
                if (dbVersion.Major >= 8)
                {
                    return connection.ExecuteDataItem<AlbumInfo>(selectCameraAllImportAlbums_8);
                }
                return connection.ExecuteDataItem<AlbumInfo>(selectCameraAllImportAlbums);
            }
            catch (Exception e)
            {
                ZALRELIN.Common.Loger.WriteLine("QueryCameraAllImportAlbum failed: ", e);
                return null;
            }
        }

        /// <summary>
        /// Reads ZKIND for the album with this uid. Any exception is logged and PhotoLib is
        /// returned.
        /// </summary>
        private AlbumKind QueryAlbumKind(string uid)
        {
            try
            {
                String sqlFormat = "select ZKIND from ZGENERICALBUM where ZUUID = @uid";

                return (AlbumKind)connection.ExecuteIntScalar(sqlFormat, new SQLiteParameter("@uid", uid));
            }
            catch (Exception e)
            {
                ZALRELIN.Common.Loger.WriteLine("QueryAlbumKind failed: " + e, LogLevel.Error);
                return AlbumKind.PhotoLib;
            }
        }

        private IList<AlbumInfo> QueryAlbums()
        {
            if (dbVersion.Major >= 8)
            {
                return connection.ExecuteDataList<AlbumInfo>(selectIOS8AlbumsSql);
            }
            else
            {
                return connection.ExecuteDataList<AlbumInfo>(selectAlbumsSql);
            }
        }

        /// <summary>
        /// Dispatches on category: library and no-category folders filter by saved asset type,
        /// recently deleted lists trashed assets, camera uses the camera query, and any other
        /// category treats folder.IntId as an album Z_PK.
        /// </summary>
        private IList<PhotoInfo> QueryPhotos(PhotoFolder folder)
        {
            switch (folder.Category)
            {
                case MediaFolderCategory.PhotoLibrary:
                    return connection.ExecuteDataList<PhotoInfo>(selectAlbumPhotosSql,
                        new SQLiteParameter("@savedassettype", 256));
                case MediaFolderCategory.None:
                    // 0 is AssetType.None, passed as an object: a bare 0 picks the DbType overload,
                    // which binds no value.
                    return connection.ExecuteDataList<PhotoInfo>(selectAlbumPhotosSql,
                        new SQLiteParameter("@savedassettype", (object)0));
                case MediaFolderCategory.RecentlyDeleted:
                    return connection.ExecuteDataList<PhotoInfo>(selectRecentlyDeletedPhotos);
                case MediaFolderCategory.Camera:
                      return QueryCameraPhotos();
                default:
                    return QueryPhotos(folder.IntId);
            }
        }

        /// <summary>
        /// Lists an album's members through the entity-numbered join table, so InitPrimaryKeys must
        /// run first to fill the placeholders. Version 8 and above also excludes trashed assets.
        /// </summary>
        private IList<PhotoInfo> QueryPhotos(int albumId)
        {
            InitPrimaryKeys();
            if (dbVersion.Major >= 8)
            {
                String sql = String.Format(selectUserAlbumPhotosSqlIOS8, facealbumsuper, assetsuper);
                return connection.ExecuteDataList<PhotoInfo>(sql, new SQLiteParameter("@id", albumId));
            }
            else
            {
                String sql = String.Format(selectUserAlbumPhotosSql, facealbumsuper, assetsuper);
                return connection.ExecuteDataList<PhotoInfo>(sql, new SQLiteParameter("@id", albumId));
            }
        }


        /// <summary>
        /// Version 8 and above selects only the FavoriteInfo columns, including the join's order
        /// column, in member order. Older versions reuse the full member query.
        /// </summary>
        private IList<FavoriteInfo> QueryVirtualAlbumPhotos(int albumId)
        {
            InitPrimaryKeys();
            if (dbVersion.Major >= 8)
            {
                string sql = String.Format(selectVirtualAlbumPhotosOrderSql, facealbumsuper, assetsuper);
                return connection.ExecuteDataList<FavoriteInfo>(sql, new SQLiteParameter("@id", albumId));
            }
            else
            {
                String sql = String.Format(selectUserAlbumPhotosSql, facealbumsuper, assetsuper);
                return connection.ExecuteDataList<FavoriteInfo>(sql, new SQLiteParameter("@id", albumId));
            }
        }

        /// <summary>
        /// Builds records for all camera photos and then closes the connection. Unlike GetPhotos, a
        /// Fill failure here is not caught and propagates to the caller.
        /// </summary>
        public IList<IOSPhotoRecord> GetCameraPhotos()
        {
            List<IOSPhotoRecord> recordList = new List<IOSPhotoRecord>();
            IList<PhotoInfo> photoInfos = QueryCameraPhotos();
            foreach (PhotoInfo photoInfo in photoInfos)
            {
                IOSPhotoRecord record = new IOSPhotoRecord();
                photoInfo.Fill(record);
                recordList.Add(record);
            }
            connection.Close();
            return recordList;
        }


        /// <summary>
        /// Returns live photos in the requested trash state (1 when isdelete is true, 0 otherwise),
        /// or null below version 9.
        /// </summary>
        private IList<PhotoInfo> QueryLivePhotos(bool isdelete)
        {
            InitPrimaryKeys();
            if (dbVersion.Major >= 9)
            {
                string selectCameraPhotosSql = string.Empty;
                if (isdelete)//ios9.0
                {
                    selectCameraPhotosSql = String.Format(selectLivePhotos, 1);
                }
                else
                {
                    selectCameraPhotosSql = String.Format(selectLivePhotos, 0);
                }
                return connection.ExecuteDataList<PhotoInfo>(selectCameraPhotosSql);
            }
            return null;
        }

        /// <summary>
        /// Fills both placeholders with the entity numbers. Version 8 and above uses the
        /// trash-filtered variant.
        /// </summary>
        private IList<PhotoInfo> QueryCameraPhotos()
        {
            
            InitPrimaryKeys();
            if (dbVersion.Major >= 8)
            {
                return connection.ExecuteDataList<PhotoInfo>(String.Format(selectUserCameraPhotosSqlIOS8_SE, facealbumsuper, assetsuper));
            }
            else
            {
                return connection.ExecuteDataList<PhotoInfo>(String.Format(selectUserCameraPhotosSql_SE, facealbumsuper, assetsuper));
            }
            
        }

        private IList<FavoriteInfo> QueryCameraVideos()
        {
            if (dbVersion.Major >= 8)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataList<FavoriteInfo>(selectCameraVideos);
            }
            return null;
        }

        /// <summary>
        /// folderid is the person Z_PK that the favorite Fill kept as the folder id. Null is
        /// returned below version 10.
        /// </summary>
        private IList<FavoriteInfo> QueryPeople(int folderid)
        {
            if (dbVersion.Major >= 10)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataList<FavoriteInfo>(selectCameraPeople, new SQLiteParameter("@folderid", folderid));
            }
            return null;          
        }

        private IList<FavoriteInfo> QueryDepthEffect()
        {
            if (dbVersion.Major >= 10)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataList<FavoriteInfo>(selectDepthEffect);
            }
            return null;        
        }

        private IList<FavoriteInfo> QueryPlaces()
        {
            if (dbVersion.Major >= 10)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataList<FavoriteInfo>(selectCameraPlaces);
            }
            return null;
        }

        private IList<FavoriteInfo> QuerySelfies()
        {
            if (dbVersion.Major >= 9)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataList<FavoriteInfo>(selectCameraSelfies);
            }
            return null;
        }


        private IList<FavoriteInfo> QueryFavorites()
        {
            if (dbVersion.Major >= 8)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataList<FavoriteInfo>(selectCameraFavorites);
            }
            return null;
        }

        private IList<FavoriteInfo> QueryCameraAllImport()
        {
            InitPrimaryKeys();
            return connection.ExecuteDataList<FavoriteInfo>(selectCameraAllImport);
        }

        private IList<PhotoInfo> QueryRecentlyDeleted()
        {
            if (dbVersion.Major >= 8)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataList<PhotoInfo>(selectRecentlyDeletedPhotos);
            }
            return null;
        }

        /// <summary>
        /// cameratype is a stored ZKINDSUBTYPE value (1, 2, 10, 101 or 102 from
        /// QueryPhotos(FavoriteFolder)), and null is returned below version 8.
        /// </summary>
        private IList<FavoriteInfo> QueryCameraVirtualAlbumPhotos(int cameratype)
        {
            if (dbVersion.Major >= 8)
            {
                InitPrimaryKeys();
                string albumsql = string.Format(selectCameraVirtualAlbumPhotos, cameratype);
                return connection.ExecuteDataList<FavoriteInfo>(albumsql);
            }
            return null;
        }

        /// <summary>
        /// Runs the grouped burst query once per distinct burst identifier, so the result holds one
        /// item per burst. The formatted SQL does not depend on the burst and is the same on every
        /// pass.
        /// </summary>
        private IList<FavoriteInfo> QueryCameraBursts()
        {
            if (dbVersion.Major >= 8)
            {
                InitPrimaryKeys();
                List<CameraBurstsUUID> burstsUUIDS = connection.ExecuteDataList<CameraBurstsUUID>(selectCameraBurstsUUID);
                List<FavoriteInfo> list = new List<FavoriteInfo>();
                foreach (var burst in burstsUUIDS)
                {
                    string albumsql = string.Format(selectCameraBursts, facealbumsuper, assetsuper);
                    list.AddRange(connection.ExecuteDataList<FavoriteInfo>(albumsql, new SQLiteParameter("@burstsuuid", burst.burstsuuid)));
                }
                return list;
            }
            return null;
        }


        /// <summary>
        /// Dispatches on the favorite subclass. Subclasses not listed, such as Albums, Event, Face,
        /// None and LastImport, fall through to the album-membership query using folder.IntId. For
        /// bursts, the folder's KeyPhotoId is set from the first result as a side effect.
        /// </summary>
        private IList<FavoriteInfo> QueryPhotos(FavoriteFolder folder)
        {
            switch (folder.SubClass)
            {
                case ZALRELIN.Device.FavoriteSubClass.DepthEffect:
                    return QueryDepthEffect();
                case ZALRELIN.Device.FavoriteSubClass.People:
                    return QueryPeople(folder.IntId);
                case ZALRELIN.Device.FavoriteSubClass.Places:
                    return QueryPlaces();
                case ZALRELIN.Device.FavoriteSubClass.Favorites:
                    return QueryFavorites();
                case ZALRELIN.Device.FavoriteSubClass.LivePhotos:
                    return QueryCameraVirtualAlbumPhotos(2);
                case ZALRELIN.Device.FavoriteSubClass.AllImport:
                    return QueryCameraAllImport();
                case ZALRELIN.Device.FavoriteSubClass.Screenshots:
                    return QueryCameraVirtualAlbumPhotos(10);
                case ZALRELIN.Device.FavoriteSubClass.Bursts:
                    var list = QueryCameraBursts();
                    if (list != null && list.Count > 0)
                    {
                        folder.KeyPhotoId = ValueToGuidString(list[0].uid);
                    }
                    return list;
                case FavoriteSubClass.TimeLapse:
                    return QueryCameraVirtualAlbumPhotos(102);
                case FavoriteSubClass.SloMo:
                    return QueryCameraVirtualAlbumPhotos(101);
                case ZALRELIN.Device.FavoriteSubClass.Videos: 
                      return QueryCameraVideos();
                case FavoriteSubClass.Panoramas:
                    return QueryCameraVirtualAlbumPhotos(1);
                case ZALRELIN.Device.FavoriteSubClass.Selfies:
                    return QuerySelfies();
            }
            return QueryVirtualAlbumPhotos(folder.IntId);
        }

        #region Helper
        private List<PrimaryKey> GetPrimayKeys()
        {
            return connection.ExecuteDataList<PrimaryKey>(selectPrimaryKeySql);
        }

        /// <summary>
        /// A byte array is parsed by GuidHelper and formatted, a string is returned unchanged, and
        /// a Guid is formatted. Null or any other type gives an empty string.
        /// </summary>
        private static string ValueToGuidString(Object value)
        {
            if (value is byte[])
            {
                return GuidHelper.ToUUIDString(GuidHelper.Parse((byte[])value));
            }
            else if (value is string)
            {
                return (string)value;
            }
            else if (value is Guid)
            {
                return GuidHelper.ToUUIDString((Guid)value);
            }
            return string.Empty;
        }
        #endregion
    }
}

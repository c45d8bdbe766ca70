/*
 * Reads a device's photo-library SQLite database and turns its rows into the program's album
 * objects (EIV.YIV), group objects (ZPV.HPV) and asset objects (CIV.FIV, EPV.YPV). The constructor
 * opens the database and builds the asset query strings once, based on the device's major version.
 * Every public method then picks a query by that same version, runs it through EKQ, and maps the
 * rows into small row classes. Those row classes translate stored kinds and types into category
 * and group codes through their Fill methods. Album and asset queries also need entity ids from
 * Z_PRIMARYKEY, so those methods call EnsurePrimaryKeys before formatting their SQL.
 */
namespace A
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Drawing;
    using System.IO;
    using UF;
    using VK;
    using ZALRELIN.Device;
    using XF;

    /// <summary>
    /// Holds an open EKQ connection from construction until Dispose. Caches primary key rows and
    /// the entity ids derived from them after the first successful lookup.
    /// </summary>
    internal class ZRV : LRV, IDisposable
    {
        /// <summary>
        /// Category codes that the Fill methods write into albums and assets. GetAssets and WL
        /// switch on these codes to choose a query and extra processing.
        /// </summary>
        private const HNP NoCategory = (HNP)0;
        private const HNP AlbumCategory = (HNP)1;
        private const HNP PhotoCategory = (HNP)2;
        private const HNP SyncedCategory = (HNP)5;
        private const HNP SyncedAlbumCategory = (HNP)6;
        private const HNP SharedCategory = (HNP)7;
        private const HNP RecentlyDeletedCategory = (HNP)8;

        /// <summary>
        /// Group codes that the group Fill method assigns. GetGroupAssets dispatches on them:
        /// negative codes pick a dedicated smart-group query, and any other code falls through to
        /// the album reference query.
        /// </summary>
        private const TJP DepthEffectGroup = (TJP)(-14);
        private const TJP PersonGroup = (TJP)(-13);
        private const TJP PlacesGroup = (TJP)(-12);
        private const TJP FavoritesGroup = (TJP)(-11);
        private const TJP LivePhotosGroup = (TJP)(-10);
        private const TJP SmartFolderGroup = (TJP)(-9);
        private const TJP ImportsGroup = (TJP)(-8);
        private const TJP ScreenshotsGroup = (TJP)(-7);
        private const TJP BurstsGroup = (TJP)(-6);
        private const TJP TimeLapseGroup = (TJP)(-5);
        private const TJP SlowMotionGroup = (TJP)(-4);
        private const TJP VideosGroup = (TJP)(-3);
        private const TJP PanoramasGroup = (TJP)(-2);
        private const TJP SelfiesGroup = (TJP)(-1);
        private const TJP AlbumGroup = (TJP)0;
        private const TJP SharedGroup = (TJP)1;
        private const TJP SpecialGroup = (TJP)3;
        private const TJP SharedOtherGroup = (TJP)4;

        /// <summary>
        /// DL keeps an album only when its rm equals this state.
        /// </summary>
        private const WRV AlbumListState = (WRV)0;
        /// <summary>
        /// Bit 256 in an asset's sf flags. AssetRow.Fill clears it for paths outside the expected
        /// prefix, and WL clears it for recently deleted assets.
        /// </summary>
        private const BNP FileFlag = (BNP)256;
        /// <summary>
        /// Storage codes for assets. AssetRow.Fill sets OutsideStorage when the path check fails,
        /// and every other asset ends with DeviceStorage.
        /// </summary>
        private const QNP OutsideStorage = (QNP)5;
        private const QNP DeviceStorage = (QNP)2;
        /// <summary>
        /// Media types reported for assets. A video row whose extension matches one specific value
        /// is still reported as PhotoMedia.
        /// </summary>
        private const ZALRELIN.Device.MediaType PhotoMedia = (ZALRELIN.Device.MediaType)4;
        private const ZALRELIN.Device.MediaType VideoMedia = (ZALRELIN.Device.MediaType)2;

        /// <summary>
        /// Source of the version (device.I.I) that gates nearly every query in this class.
        /// </summary>
        private JVL device;
        private EKQ database;
        private string databasePath;
        /// <summary>
        /// Stays null until EnsurePrimaryKeys loads it. The three entity ids stay 0 until a
        /// matching row is found, and they are formatted into album and asset queries as {0} and
        /// {1}.
        /// </summary>
        private List<PrimaryKeyRow> primaryKeys;
        private int keyEntityId;
        private int albumEntityId;
        private int assetEntityId;
        private const int NoId = -1;
        /// <summary>
        /// Uids given to the placeholder library and camera-roll albums that DL adds when the
        /// database has none.
        /// </summary>
        private readonly string libraryAlbumUid = DAV.I(143923);
        private readonly string cameraRollAlbumUid = DAV.I(143996);
        private const string PrimaryKeySelect = "select Z_ENT as id, Z_NAME as name, Z_MAX as max, Z_SUPER as super from Z_PRIMARYKEY";
        private const string AssetCountSelect = "select count(*) as count from ZGENERICASSET";
        private const string AlbumColumns = "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid  ";
        private const string LegacyAlbumSelect = "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid   from ZGENERICALBUM as album left join ZGENERICASSET as asset on album.ZKEYASSET=asset.Z_PK ";
        private const string AlbumSelect = "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid  , album.ZCLOUDLOCALSTATE as icloudstate  from ZGENERICALBUM as album left join ZGENERICASSET as asset on album.ZKEYASSET=asset.Z_PK  where album.ZTRASHEDSTATE = 0 ";
        /// <summary>
        /// Query strings built by BuildQueries. Several keep string.Format placeholders that are
        /// filled in at call time with entity ids, a trash state, a subtype or a burst id.
        /// </summary>
        private string assetSelect;
        private const string AssetFrom = " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET ";
        private string assetQuery;
        private string assetsByTypeQuery;
        private string assetByUidQuery;
        private string legacyAlbumAssetsQuery;
        private string albumAssetsBaseQuery;
        private string albumAssetsQuery;
        private string legacyCameraRollQuery;
        private string cameraRollQuery;
        private string livePhotosQuery;
        private const string PeopleIdsSelect = "select distinct(ZPERSON) as pid from ZDETECTEDFACE as face left join ZPERSON as people on face.[ZPERSON] = people.Z_PK  where ((people.ZASSOCIATEDFACEGROUP is null and people.ZFACECOUNT > 0)  or (face.ZFACEGROUPBEINGKEYFACE is null and people.Z_PK in (select Z_PK from ZPERSON where ZFACECOUNT > 0 and ZKEYFACE is not null)))  and face.[ZBLURSCORE] > 0  order by people.[ZFACECOUNT] DESC";
        private const string PersonSelect = "select people.Z_PK as id, people.[ZPERSONUUID] as uid, -12 as subtype,  people.ZFACECOUNT as photocount,  people.ZFULLNAME as title, 0 as keyphoto, asset.[ZUUID] as keyphotouid  from ZPERSON as people left join ZDETECTEDFACE as face on people.[Z_PK] = face.ZPERSON  left join ZGENERICASSET as asset on face.[ZASSET] = asset.Z_PK  where  asset.ZTRASHEDSTATE = 0 And people.Z_PK = @id";
        private const string DepthEffectSelect = "select -14 as id, '695E1439-3C26-4d54-9AB3-488B86FED069' as uid, -14 as subtype, count(*) as photocount, 'DepthEffect' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET  as a, ZADDITIONALASSETATTRIBUTES as b  where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0  and a.ZORIGINALCOLORSPACE = 'Display P3' and a.ZCUSTOMRENDEREDVALUE > 0 and ((a.ZCUSTOMRENDEREDVALUE%2 == 0 and a.ZMODIFICATIONDATE-a.ZDATECREATED <= 1) or a.ZCUSTOMRENDEREDVALUE == 8)";
        private const string PlacesSelect = "select -11 as id, 'D1E81625-C464-4558-AA79-7BE6EDE70590' as uid, -11 as subtype, count(*) as photocount, 'Places' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET  as a, ZADDITIONALASSETATTRIBUTES as b  where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and b.ZLOCATIONHASH != 0 and b.ZLOCATIONHASH is not null";
        private const string RecentlyDeletedSelect = "select -6 as id, '34626B4F-FE67-4249-B054-DD5C920EBA95' as uid, -6 as kind, count(*) as photocount, 'Recently Deleted' as title, -6 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET  as a, ZADDITIONALASSETATTRIBUTES as b  where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 1 ";
        private string deletedAssetsQuery;
        private const string SelfiesSelect = "select -5 as id, '97693223-2B08-4A95-B09F-8BDEFE113C07' as uid, -5 as subtype, count(*) as photocount, 'Selfies' as title, -5 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET, ZADDITIONALASSETATTRIBUTES where ZGENERICASSET.ZADDITIONALATTRIBUTES = ZADDITIONALASSETATTRIBUTES.[Z_PK]  and  ZTRASHEDSTATE = 0  and ZADDITIONALASSETATTRIBUTES.ZCAMERACAPTUREDEVICE = 1";
        private const string FavoritesSelect = "select -10 as id, 'F1792C63-3E10-44AB-8072-1387CD383467' as uid, -10 as subtype, count(*) as photocount, 'Favorites' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET where ZTRASHEDSTATE = 0 and ZFAVORITE=1";
        private const string CameraTypesSelect = "select DISTINCT ZKINDSUBTYPE as cameratype from ZGENERICASSET where ZKINDSUBTYPE != 0 and ZTRASHEDSTATE = 0 ";
        private const string CameraTypeSelect = "select 0 as id, '18B063AD-8852-46C3-AEC3-F591F3FDDC3D' as uid, ZKINDSUBTYPE as subtype, count(*) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET where  ZTRASHEDSTATE = 0 and ZKINDSUBTYPE = {0}";
        private const string VideosSelect = "select -7 as id, '5E223119-2205-4EA4-A8DF-FDC4E330549D' as uid, -1 as subtype, count(*) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET  as a, ZADDITIONALASSETATTRIBUTES as b  where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and  ZKIND = 1";
        private const string BurstsSelect = "select -8 as id, 'C2E905F4-18F4-40C2-BC13-5300BD648807' as uid, -7 as subtype, count(DISTINCT ZAVALANCHEUUID) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET where  ZTRASHEDSTATE = 0  and ZAVALANCHEUUID is not null";
        private const string BurstIdsSelect = "select DISTINCT ZAVALANCHEUUID as burstsuuid from ZGENERICASSET WHERE  ZTRASHEDSTATE = 0 and  ZAVALANCHEUUID is not null";
        private const string LegacyImportsSelect = "select -9 as id, '3F556EAE-B072-4055-B41E-BEDA118386C5' as uid, -8 as subtype, count(b.Z_PK) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b  where a.ZADDITIONALATTRIBUTES = b.Z_PK and b.ZIMPORTSESSIONID is not null";
        private const string ImportsSelect = "select -9 as id, '3F556EAE-B072-4055-B41E-BEDA118386C5' as uid, -8 as subtype, count(b.Z_PK) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b  where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and b.ZIMPORTSESSIONID is not null";
        private const string RootAlbumSelect = "select Z_PK from ZGENERICALBUM where ZKIND = 1000";
        private string albumRefsBaseQuery;
        private string albumRefsQuery;
        private string subtypeAssetsQuery;
        private string selfiesQuery;
        private string favoritesQuery;
        private string videosQuery;
        private string burstAssetsQuery;
        private string importsQuery;
        private string additionalQuery;
        private string placesQuery;
        private string personAssetsQuery;
        private string depthEffectQuery;

        /// <summary>
        /// Opens the database with Unix-epoch date handling. BuildQueries must run here, because
        /// every query field is null until it does.
        /// </summary>
        public ZRV(JVL device, string path)
        {
            this.device = device;
            this.databasePath = path;
            this.database = new EKQ(path, SQLiteDateFormats.UnixEpoch, DateTimeKind.Unspecified);
            this.BuildQueries(device.I.I);
        }

        /// <summary>
        /// The finalizer passes false, so it never touches the database object, which may already
        /// have been finalized itself.
        /// </summary>
        ~ZRV()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Releases the database and stops the finalizer from running later.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Only an explicit Dispose call reaches the database, and only when one was created.
            if (disposing && (this.database != null))
            {
                this.database.Dispose();
            }
        }

        /// <summary>
        /// Loads Z_PRIMARYKEY lazily, and only when the database file exists and keys are not yet
        /// cached, so the table is read at most once per instance after a success. The entity ids
        /// come from the super column, not the id column. If the file is missing, the ids stay 0
        /// and the queries are formatted with 0.
        /// </summary>
        private void EnsurePrimaryKeys()
        {
            if (this.I && (this.primaryKeys == null))
            {
                this.primaryKeys = this.GetPrimaryKeys();
                // Find returns the first row with a matching name. A null result leaves the id at
                // its previous value.
                PrimaryKeyRow row = this.primaryKeys.Find(new Predicate<PrimaryKeyRow>(this.IsKeyEntity));
                if (row != null)
                {
                    this.keyEntityId = row.super;
                }
                // The album id prefers one entity name and falls back to a second name only when
                // the first is absent. For example, if only the fallback row exists with super 5,
                // albumEntityId becomes 5.
                row = this.primaryKeys.Find(new Predicate<PrimaryKeyRow>(this.IsAlbumEntity));
                if (row != null)
                {
                    this.albumEntityId = row.super;
                }
                else
                {
                    row = this.primaryKeys.Find(new Predicate<PrimaryKeyRow>(this.IsLegacyAlbumEntity));
                    if (row != null)
                    {
                        this.albumEntityId = row.super;
                    }
                }
                row = this.primaryKeys.Find(new Predicate<PrimaryKeyRow>(this.IsAssetEntity));
                if (row != null)
                {
                    this.assetEntityId = row.super;
                }
            }
        }

        /// <summary>
        /// Each entity predicate compares the row name to a fixed text, ignoring case under the
        /// current culture.
        /// </summary>
        private bool IsKeyEntity(PrimaryKeyRow row)
        {
            return string.Equals(row.name, DAV.I(24441), StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsAlbumEntity(PrimaryKeyRow row)
        {
            return string.Equals(row.name, DAV.I(126486), StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsLegacyAlbumEntity(PrimaryKeyRow row)
        {
            return string.Equals(row.name, DAV.I(126505), StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsAssetEntity(PrimaryKeyRow row)
        {
            return string.Equals(row.name, DAV.I(126536), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Checks the file on disk on every access. EnsurePrimaryKeys uses it to skip the key
        /// lookup when the database path no longer exists.
        /// </summary>
        public bool I
        {
            get
            {
                return File.Exists(this.databasePath);
            }
        }

        /// <summary>
        /// Runs a single-value query and converts its result to an int.
        /// </summary>
        public int Z()
        {
            return Convert.ToInt32(this.database.I(DAV.I(126547)));
        }

        /// <summary>
        /// Builds the top-level album list. The recently deleted row is appended after the regular
        /// albums, and each row is filled and then adjusted by its kind. Only the first camera roll
        /// or root album and the first photo stream are kept, and an empty recently deleted album
        /// is skipped. Items survive only with the list state and either a title or a nonzero
        /// count. The method then guarantees a library entry and puts the camera roll first.
        /// </summary>
        public IList<EIV.YIV> DL()
        {
            List<EIV.YIV> list = new List<EIV.YIV>();
            EIV.YIV cameraRoll = null;
            EIV.YIV library = null;
            IList<AlbumRow> albums = this.GetAlbums();
            AlbumRow deleted = this.GetRecentlyDeletedAlbum();
            if (deleted != null)
            {
                albums.Add(deleted);
            }
            foreach (AlbumRow album in albums)
            {
                // The try sits inside the loop, so a failing row is logged with its title and
                // skipped while the other albums are still listed.
                try
                {
                    EIV.YIV item = new EIV.YIV();
                    album.Fill(item);
                    switch (album.kind)
                    {
                        case AlbumKind.Generated:
                            if (string.IsNullOrEmpty(item.DL))
                            {
                                item.DL = RCR.I(DAV.I(126706), DAV.I(126727));
                            }
                            break;

                        case AlbumKind.RecentlyDeleted:
                            if (album.photocount == 0)
                            {
                                // continue inside the switch skips the Add below as well, so a
                                // recently deleted album with no photos never appears.
                                continue;
                            }
                            if (string.IsNullOrEmpty(item.DL))
                            {
                                item.DL = RCR.I(DAV.I(126634), DAV.I(126673));
                            }
                            break;

                        case AlbumKind.CameraRoll:
                        case AlbumKind.RootAlbum:
                            // CameraRoll and RootAlbum share one slot, so whichever comes first in
                            // the query order wins and later ones are dropped.
                            if (cameraRoll != null)
                            {
                                continue;
                            }
                            cameraRoll = item;
                            break;

                        case AlbumKind.PhotoStream:
                            // A second photo stream row is dropped, and the first one is
                            // remembered so no placeholder library is added later.
                            if (library != null)
                            {
                                continue;
                            }
                            if (string.IsNullOrEmpty(item.DL))
                            {
                                item.DL = RCR.I(DAV.I(126367), DAV.I(126400));
                            }
                            library = item;
                            break;
                    }
                    if ((item.rm == AlbumListState) && (!string.IsNullOrEmpty(item.DL) || (album.photocount != 0)))
                    {
                        list.Add(item);
                    }
                }
                catch (Exception exception)
                {
                    JKN.I(string.Format(DAV.I(126740), album.title), exception);
                }
            }
            // With no photo stream row, a placeholder library with id -1 is inserted, at index 1
            // when a camera roll exists and at 0 otherwise. For example, [cameraRoll, X] becomes
            // [cameraRoll, library, X].
            if (library == null)
            {
                library = new EIV.YIV(-1, this.libraryAlbumUid, RCR.I(DAV.I(126367), DAV.I(126400)), AlbumCategory, WRV.I);
                if (cameraRoll != null)
                {
                    list.Insert(1, library);
                }
                else
                {
                    list.Insert(0, library);
                }
            }
            if (cameraRoll != null)
            {
                // Moves the camera roll to the front. For example, [X, cameraRoll, Y] becomes
                // [cameraRoll, X, Y]; a list of one item is left as it is.
                if ((list.Count > 1) && !ReferenceEquals(list[0], cameraRoll))
                {
                    list.Remove(cameraRoll);
                    list.Insert(0, cameraRoll);
                }
            }
            else if (cameraRoll == null)
            {
                // With no camera roll row at all, a placeholder with id -2 and the camera-roll uid
                // takes index 0.
                library = new EIV.YIV(-2, this.cameraRollAlbumUid, RCR.I(DAV.I(126787), DAV.I(126826)), PhotoCategory, WRV.I);
                list.Insert(0, library);
            }
            return list;
        }

        /// <summary>
        /// Converts album rows to groups and skips null rows. A group is kept only when Fill set kc
        /// to WRV.Z. Smart-folder and depth-effect rows additionally need a nonzero photo count. A
        /// row whose Fill throws is logged and skipped.
        /// </summary>
        private IList<ZPV.HPV> ToGroups(List<AlbumRow> albums)
        {
            List<ZPV.HPV> list = new List<ZPV.HPV>();
            foreach (AlbumRow album in albums)
            {
                if (album != null)
                {
                    try
                    {
                        ZPV.HPV group = new ZPV.HPV();
                        album.Fill(group);
                        if ((group.kc == WRV.Z) && (((album.kind != AlbumKind.SmartFolder) && (album.kind != AlbumKind.DepthEffect)) || (album.photocount != 0)))
                        {
                            list.Add(group);
                        }
                    }
                    catch (Exception exception)
                    {
                        JKN.I(DAV.I(126849), exception);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Collects the synthetic group rows in a fixed order, which becomes the display order
        /// before the regular albums. Each getter returns null below its version threshold. Most
        /// groups also need a positive photo count, but the two later single groups and the people
        /// rows are added without a count check; ToGroups still drops a zero-count depth-effect
        /// row.
        /// </summary>
        private IList<ZPV.HPV> GetSmartGroups()
        {
            List<AlbumRow> list = new List<AlbumRow>();
            AlbumRow first = this.GetFirstIos8Group();
            if ((first != null) && (first.photocount > 0))
            {
                list.Add(first);
            }
            AlbumRow ios9 = this.GetIos9Group();
            if ((ios9 != null) && (ios9.photocount > 0))
            {
                list.Add(ios9);
            }
            AlbumRow second = this.GetSecondIos8Group();
            if ((second != null) && (second.photocount > 0))
            {
                list.Add(second);
            }
            AlbumRow third = this.GetThirdIos8Group();
            if ((third != null) && (third.photocount > 0))
            {
                list.Add(third);
            }
            // One row per distinct camera type. GetCameraTypeGroups returns null below version 8
            // or when no type is found, hence the null check.
            IList<AlbumRow> cameraTypes = this.GetCameraTypeGroups();
            if (cameraTypes != null)
            {
                foreach (AlbumRow cameraType in cameraTypes)
                {
                    if (cameraType.photocount > 0)
                    {
                        list.Add(cameraType);
                    }
                }
            }
            AlbumRow imports = this.GetImportsGroup();
            if ((imports != null) && (imports.photocount > 0))
            {
                list.Add(imports);
            }
            AlbumRow firstIos10 = this.GetFirstIos10Group();
            if (firstIos10 != null)
            {
                list.Add(firstIos10);
            }
            IList<AlbumRow> people = this.GetPeopleGroups();
            if (people != null)
            {
                foreach (AlbumRow person in people)
                {
                    list.Add(person);
                }
            }
            AlbumRow secondIos10 = this.GetSecondIos10Group();
            if (secondIos10 != null)
            {
                list.Add(secondIos10);
            }
            return this.ToGroups(list);
        }

        /// <summary>
        /// Returns the smart groups first, then the regular albums converted by ToGroups.
        /// </summary>
        public IList<ZPV.HPV> LL()
        {
            List<ZPV.HPV> list = new List<ZPV.HPV>();
            List<AlbumRow> list2 = new List<AlbumRow>();
            list2.AddRange(this.GetAlbums());
            list.AddRange(this.GetSmartGroups());
            list.AddRange(this.ToGroups(list2));
            return list;
        }

        /// <summary>
        /// Loads the assets of one album by its category and maps each row, logging and skipping
        /// any row that fails. For the camera roll and recently deleted categories on version 9 or
        /// later, it then marks live photos, using the trashed query only for recently deleted.
        /// </summary>
        public IList<CIV.FIV> WL(EIV album)
        {
            List<CIV.FIV> list = new List<CIV.FIV>();
            IList<AssetRow> rows = this.GetAssets(album);
            foreach (AssetRow row in rows)
            {
                try
                {
                    CIV.FIV asset = new CIV.FIV();
                    row.Fill(asset);
                    // Recently deleted assets always end without the file flag, whatever
                    // AssetRow.Fill decided.
                    if ((album.Category == RecentlyDeletedCategory) && ((asset.sf & FileFlag) == FileFlag))
                    {
                        asset.sf &= ~FileFlag;
                    }
                    list.Add(asset);
                }
                catch (Exception exception)
                {
                    JKN.I(string.Format(DAV.I(126908), row.title), exception);
                }
            }
            if ((album.Category == PhotoCategory) && (this.device.I.I.Major >= 9))
            {
                this.MarkLivePhotos(list, false);
            }
            if ((album.Category == RecentlyDeletedCategory) && (this.device.I.I.Major >= 9))
            {
                this.MarkLivePhotos(list, true);
            }
            return list;
        }

        /// <summary>
        /// Maps the asset references of a group into EPV.YPV items. Each failing row is logged with
        /// its uid and skipped.
        /// </summary>
        public IList<EPV.YPV> WL(ZPV group)
        {
            List<EPV.YPV> list = new List<EPV.YPV>();
            IList<AssetRefRow> rows = this.GetGroupAssets(group);
            foreach (AssetRefRow row in rows)
            {
                try
                {
                    EPV.YPV item = new EPV.YPV();
                    row.Fill(item);
                    list.Add(item);
                }
                catch (Exception exception)
                {
                    JKN.I(string.Format(DAV.I(126908), row.uid), exception);
                }
            }
            return list;
        }

        /// <summary>
        /// Looks up one asset by uid. Version 8 or later binds the uid text as it is, while older
        /// versions convert it with CYN.I first. Returns the first matching row as an asset, or
        /// null when no row matches.
        /// </summary>
        public CIV.FIV QL(string uid)
        {
            object value;
            if (this.device.I.I.Major >= 8)
            {
                value = uid;
            }
            else
            {
                value = CYN.I(uid);
            }
            List<AssetRow> list = this.database.I<AssetRow>(this.assetByUidQuery, new SQLiteParameter[] { new SQLiteParameter(DAV.I(51371), value) });
            if ((list != null) && (list.Count > 0))
            {
                CIV.FIV asset = new CIV.FIV();
                list[0].Fill(asset);
                return asset;
            }
            return null;
        }

        /// <summary>
        /// Flags the assets that the live-photo query returns for the given trash state. Matching
        /// is by database id through a linear search, so the cost grows with the product of both
        /// list sizes. Rows with no match in the given list are ignored. A match gets se set and
        /// two extra paths derived from rr and LL with the same suffix argument.
        /// </summary>
        private void MarkLivePhotos(List<CIV.FIV> assets, bool trashed)
        {
            IList<AssetRow> list = this.GetLivePhotoAssets(trashed);
            if (list != null)
            {
                foreach (AssetRow row in list)
                {
                    CIV.FIV asset = this.FindById(assets, row.id);
                    if (asset != null)
                    {
                        asset.se = true;
                        asset.OL = NKN.I(asset.rr, DAV.I(126955));
                        asset.PL = NKN.I(asset.LL, DAV.I(126955));
                    }
                }
            }
        }

        private CIV.FIV FindById(List<CIV.FIV> assets, int id)
        {
            if ((assets != null) && (assets.Count > 0))
            {
                foreach (CIV.FIV asset in assets)
                {
                    if (asset.I == id)
                    {
                        return asset;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// On version 8 or later, reads the distinct camera types and runs one group query per
        /// type, formatting the integer type into the SQL. Results are appended in type order.
        /// Returns null below version 8 or when there are no types.
        /// </summary>
        private IList<AlbumRow> GetCameraTypeGroups()
        {
            if (this.device.I.I.Major >= 8)
            {
                List<CameraTypeRow> list = this.database.I<CameraTypeRow>(DAV.I(126964));
                if ((list != null) && (list.Count > 0))
                {
                    List<AlbumRow> list2 = new List<AlbumRow>();
                    foreach (CameraTypeRow row in list)
                    {
                        string query = string.Format(DAV.I(127182), row.cameratype);
                        list2.AddRange(this.database.I<AlbumRow>(query));
                    }
                    return list2;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns one synthetic group row on version 8 or later and null otherwise. The next two
        /// getters follow the same pattern with their own queries.
        /// </summary>
        private AlbumRow GetThirdIos8Group()
        {
            if (this.device.I.I.Major >= 8)
            {
                return this.database.I<AlbumRow>(DAV.I(127640));
            }
            return null;
        }

        private AlbumRow GetSecondIos8Group()
        {
            if (this.device.I.I.Major >= 8)
            {
                return this.database.I<AlbumRow>(DAV.I(128142));
            }
            return null;
        }

        private AlbumRow GetFirstIos8Group()
        {
            if (this.device.I.I.Major >= 8)
            {
                return this.database.I<AlbumRow>(DAV.I(128722));
            }
            return null;
        }

        /// <summary>
        /// Same pattern as the getters above, but it needs version 9.
        /// </summary>
        private AlbumRow GetIos9Group()
        {
            if (this.device.I.I.Major >= 9)
            {
                return this.database.I<AlbumRow>(DAV.I(129168));
            }
            return null;
        }

        /// <summary>
        /// On version 10 or later, reads person ids in query order and loads one group row per id,
        /// with the id bound as a parameter. Ids that produce no row are skipped. Returns null
        /// below version 10 or when the id list is empty.
        /// </summary>
        private IList<AlbumRow> GetPeopleGroups()
        {
            if (this.device.I.I.Major >= 10)
            {
                List<PersonIdRow> list = this.database.I<PersonIdRow>(DAV.I(129902));
                if ((list != null) && (list.Count > 0))
                {
                    List<AlbumRow> list2 = new List<AlbumRow>();
                    foreach (PersonIdRow person in list)
                    {
                        AlbumRow row = this.database.I<AlbumRow>(DAV.I(130678), new SQLiteParameter[] { new SQLiteParameter(DAV.I(51371), person.pid) });
                        if (row != null)
                        {
                            list2.Add(row);
                        }
                    }
                    return list2;
                }
            }
            return null;
        }

        /// <summary>
        /// Both single groups gated at version 10 follow the same pattern: one query that returns a
        /// row or null.
        /// </summary>
        private AlbumRow GetSecondIos10Group()
        {
            if (this.device.I.I.Major >= 10)
            {
                return this.database.I<AlbumRow>(DAV.I(131444));
            }
            return null;
        }

        private AlbumRow GetFirstIos10Group()
        {
            if (this.device.I.I.Major >= 10)
            {
                return this.database.I<AlbumRow>(DAV.I(132392));
            }
            return null;
        }

        /// <summary>
        /// Returns the recently deleted album row on version 8 or later. Below that, DL gets null
        /// and appends nothing.
        /// </summary>
        private AlbumRow GetRecentlyDeletedAlbum()
        {
            if (this.device.I.I.Major >= 8)
            {
                return this.database.I<AlbumRow>(DAV.I(133072));
            }
            return null;
        }

        /// <summary>
        /// Picks the imports query by version, using a different one below version 8. Any
        /// exception, including one raised by EnsurePrimaryKeys, is logged and turned into null, so
        /// GetSmartGroups then omits the imports group.
        /// </summary>
        private AlbumRow GetImportsGroup()
        {
            try
            {
                this.EnsurePrimaryKeys();
                if (this.device.I.I.Major >= 8)
                {
                    return this.database.I<AlbumRow>(DAV.I(133652));
                }
                return this.database.I<AlbumRow>(DAV.I(134280));
            }
            catch (Exception exception)
            {
                JKN.I(DAV.I(134860), exception);
                return null;
            }
        }

        /// <summary>
        /// Version 8 or later uses a different album query than older versions. Both map into
        /// AlbumRow.
        /// </summary>
        private IList<AlbumRow> GetAlbums()
        {
            if (this.device.I.I.Major >= 8)
            {
                return this.database.I<AlbumRow>(DAV.I(134929));
            }
            return this.database.I<AlbumRow>(DAV.I(135617));
        }

        /// <summary>
        /// Dispatches by album category. Album and no-category albums share the by-type query with
        /// a different bound value, recently deleted uses the trashed query, and the camera roll
        /// has its own method. Every other category is treated as a stored album whose id is
        /// album.JU.
        /// </summary>
        private IList<AssetRow> GetAssets(EIV album)
        {
            switch (album.Category)
            {
                case AlbumCategory:
                    return this.database.I<AssetRow>(this.assetsByTypeQuery, new SQLiteParameter[] { new SQLiteParameter(DAV.I(136163), 256) });

                case NoCategory:
                    return this.database.I<AssetRow>(this.assetsByTypeQuery, new SQLiteParameter[] { new SQLiteParameter(DAV.I(136163), DbType.AnsiString) });

                case RecentlyDeletedCategory:
                    return this.database.I<AssetRow>(this.deletedAssetsQuery);

                case PhotoCategory:
                    return this.GetCameraRollAssets();
            }
            return this.GetAlbumAssets(album.JU);
        }

        /// <summary>
        /// Formats the album and asset entity ids into {0} and {1} and binds the album id as a
        /// parameter. EnsurePrimaryKeys runs first so the ids are loaded before formatting. Below
        /// version 8, the legacy query is used.
        /// </summary>
        private IList<AssetRow> GetAlbumAssets(int albumId)
        {
            this.EnsurePrimaryKeys();
            if (this.device.I.I.Major >= 8)
            {
                string text = string.Format(this.albumAssetsQuery, this.albumEntityId, this.assetEntityId);
                return this.database.I<AssetRow>(text, new SQLiteParameter[] { new SQLiteParameter(DAV.I(51371), albumId) });
            }
            string str2 = string.Format(this.legacyAlbumAssetsQuery, this.albumEntityId, this.assetEntityId);
            return this.database.I<AssetRow>(str2, new SQLiteParameter[] { new SQLiteParameter(DAV.I(51371), albumId) });
        }

        /// <summary>
        /// Same formatting as GetAlbumAssets, but it maps rows into AssetRefRow. Below version 8,
        /// it reuses the legacy album-assets query for those rows.
        /// </summary>
        private IList<AssetRefRow> GetAlbumAssetRefs(int albumId)
        {
            this.EnsurePrimaryKeys();
            if (this.device.I.I.Major >= 8)
            {
                string text = string.Format(this.albumRefsQuery, this.albumEntityId, this.assetEntityId);
                return this.database.I<AssetRefRow>(text, new SQLiteParameter[] { new SQLiteParameter(DAV.I(51371), albumId) });
            }
            string str2 = string.Format(this.legacyAlbumAssetsQuery, this.albumEntityId, this.assetEntityId);
            return this.database.I<AssetRefRow>(str2, new SQLiteParameter[] { new SQLiteParameter(DAV.I(51371), albumId) });
        }

        /// <summary>
        /// Maps every camera-roll asset with no per-row try/catch, so a single failing row aborts
        /// the whole call. The database's parameterless I() is called only after all rows are
        /// mapped.
        /// </summary>
        public IList<CIV.FIV> adw()
        {
            List<CIV.FIV> list = new List<CIV.FIV>();
            IList<AssetRow> rows = this.GetCameraRollAssets();
            foreach (AssetRow row in rows)
            {
                CIV.FIV asset = new CIV.FIV();
                row.Fill(asset);
                list.Add(asset);
            }
            this.database.I();
            return list;
        }

        /// <summary>
        /// Fills the trash state into the live-photo query: true gives 1 and false gives 0, so a
        /// trashed call runs the query with {0} replaced by 1. Returns null below version 9, and
        /// MarkLivePhotos checks for that.
        /// </summary>
        private IList<AssetRow> GetLivePhotoAssets(bool trashed)
        {
            this.EnsurePrimaryKeys();
            if (this.device.I.I.Major >= 9)
            {
                string text = string.Empty;
                if (trashed)
                {
                    text = string.Format(this.livePhotosQuery, 1);
                }
                else
                {
                    text = string.Format(this.livePhotosQuery, 0);
                }
                return this.database.I<AssetRow>(text);
            }
            return null;
        }

        /// <summary>
        /// Picks the version 8 or legacy camera-roll query. Both are formatted with the album and
        /// asset entity ids, which is why EnsurePrimaryKeys runs first.
        /// </summary>
        private IList<AssetRow> GetCameraRollAssets()
        {
            this.EnsurePrimaryKeys();
            if (this.device.I.I.Major >= 8)
            {
                return this.database.I<AssetRow>(string.Format(this.cameraRollQuery, this.albumEntityId, this.assetEntityId));
            }
            return this.database.I<AssetRow>(string.Format(this.legacyCameraRollQuery, this.albumEntityId, this.assetEntityId));
        }

        /// <summary>
        /// The group asset getters below return null when the version is below their threshold: 8
        /// for videos, favorites and subtypes, 9 for selfies, and 10 for person, depth effect and
        /// places.
        /// </summary>
        private IList<AssetRefRow> GetVideosAssets()
        {
            if (this.device.I.I.Major >= 8)
            {
                this.EnsurePrimaryKeys();
                return this.database.I<AssetRefRow>(this.videosQuery);
            }
            return null;
        }

        /// <summary>
        /// Binds the person id as a parameter. The group's JU supplies that id.
        /// </summary>
        private IList<AssetRefRow> GetPersonAssets(int personId)
        {
            if (this.device.I.I.Major >= 10)
            {
                this.EnsurePrimaryKeys();
                return this.database.I<AssetRefRow>(this.personAssetsQuery, new SQLiteParameter[] { new SQLiteParameter(DAV.I(136194), personId) });
            }
            return null;
        }

        private IList<AssetRefRow> GetDepthEffectAssets()
        {
            if (this.device.I.I.Major >= 10)
            {
                this.EnsurePrimaryKeys();
                return this.database.I<AssetRefRow>(this.depthEffectQuery);
            }
            return null;
        }

        private IList<AssetRefRow> GetPlacesAssets()
        {
            if (this.device.I.I.Major >= 10)
            {
                this.EnsurePrimaryKeys();
                return this.database.I<AssetRefRow>(this.placesQuery);
            }
            return null;
        }

        private IList<AssetRefRow> GetSelfiesAssets()
        {
            if (this.device.I.I.Major >= 9)
            {
                this.EnsurePrimaryKeys();
                return this.database.I<AssetRefRow>(this.selfiesQuery);
            }
            return null;
        }

        private IList<AssetRefRow> GetFavoritesAssets()
        {
            if (this.device.I.I.Major >= 8)
            {
                this.EnsurePrimaryKeys();
                return this.database.I<AssetRefRow>(this.favoritesQuery);
            }
            return null;
        }

        /// <summary>
        /// The only group getter without a version check. It runs the imports query on every
        /// version.
        /// </summary>
        private IList<AssetRefRow> GetImportsAssets()
        {
            this.EnsurePrimaryKeys();
            return this.database.I<AssetRefRow>(this.importsQuery);
        }

        private IList<AssetRow> GetDeletedAssets()
        {
            if (this.device.I.I.Major >= 8)
            {
                this.EnsurePrimaryKeys();
                return this.database.I<AssetRow>(this.deletedAssetsQuery);
            }
            return null;
        }

        /// <summary>
        /// Formats the numeric subtype into the query. GetGroupAssets passes 1, 2, 10, 101 or 102,
        /// matching the AlbumSubtype values of the same groups.
        /// </summary>
        private IList<AssetRefRow> GetSubtypeAssets(int subtype)
        {
            if (this.device.I.I.Major >= 8)
            {
                this.EnsurePrimaryKeys();
                string text = string.Format(this.subtypeAssetsQuery, subtype);
                return this.database.I<AssetRefRow>(text);
            }
            return null;
        }

        /// <summary>
        /// Reads the distinct burst ids, then runs one reference query per id, formatted with both
        /// entity ids and the burst id. Results are appended in the order the ids were returned.
        /// </summary>
        private IList<AssetRefRow> GetBurstAssets()
        {
            if (this.device.I.I.Major >= 8)
            {
                this.EnsurePrimaryKeys();
                List<BurstIdRow> list = this.database.I<BurstIdRow>(DAV.I(136213));
                List<AssetRefRow> list2 = new List<AssetRefRow>();
                foreach (BurstIdRow burst in list)
                {
                    // Single quotes are doubled so the id stays inside its quoted SQL literal; for
                    // example, ab'c becomes ab''c. A null id becomes an empty string.
                    string burstId = (burst.burstsuuid ?? string.Empty).Replace("'", "''");
                    string str = string.Format(this.burstAssetsQuery, this.albumEntityId, this.assetEntityId, burstId);
                    list2.AddRange(this.database.I<AssetRefRow>(str));
                }
                return list2;
            }
            return null;
        }

        /// <summary>
        /// Dispatches on the group code. Codes without a case, such as regular, shared, special and
        /// smart-folder groups, use the album reference query with group.JU.
        /// </summary>
        private IList<AssetRefRow> GetGroupAssets(ZPV group)
        {
            switch (group.RH)
            {
                case DepthEffectGroup:
                    return this.GetDepthEffectAssets();

                case PersonGroup:
                    return this.GetPersonAssets(group.JU);

                case PlacesGroup:
                    return this.GetPlacesAssets();

                case SelfiesGroup:
                    return this.GetSelfiesAssets();

                case PanoramasGroup:
                    return this.GetSubtypeAssets(1);

                case SlowMotionGroup:
                    return this.GetSubtypeAssets(101);

                case TimeLapseGroup:
                    return this.GetSubtypeAssets(102);

                case VideosGroup:
                    return this.GetVideosAssets();

                case BurstsGroup:
                    {
                        // A non-empty burst result also sets group.AU from the uid of the first
                        // reference.
                        IList<AssetRefRow> list = this.GetBurstAssets();
                        if ((list != null) && (list.Count > 0))
                        {
                            group.AU = FormatId(list[0].uid);
                        }
                        return list;
                    }
                case ScreenshotsGroup:
                    return this.GetSubtypeAssets(10);

                case ImportsGroup:
                    return this.GetImportsAssets();

                case LivePhotosGroup:
                    return this.GetSubtypeAssets(2);

                case FavoritesGroup:
                    return this.GetFavoritesAssets();
            }
            return this.GetAlbumAssetRefs(group.JU);
        }

        /// <summary>
        /// Reads Z_PRIMARYKEY rows for EnsurePrimaryKeys.
        /// </summary>
        private List<PrimaryKeyRow> GetPrimaryKeys()
        {
            return this.database.I<PrimaryKeyRow>(DAV.I(136455));
        }

        /// <summary>
        /// Turns an id column value into text by trying three type checks in order and using the
        /// first that returns non-null. The last branch casts to Guid. Any value that no check
        /// accepts, including null, yields an empty string.
        /// </summary>
        private static string FormatId(object value)
        {
            if (AYV.I(value) != null)
            {
                return CYN.I(CYN.I(MHV.I(value)));
            }
            if (LKV.I(value) != null)
            {
                return NGV.I(value);
            }
            if (WKV.I(value) != null)
            {
                return CYN.I((Guid)value);
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds every asset query by joining a base select with further fragments through BTV.I.
        /// On version 8 or later, the base select first gets an extra fragment, so every query
        /// derived from it includes that part too. assetQuery and the base queries must be built
        /// before the queries derived from them.
        /// </summary>
        private void BuildQueries(Version version)
        {
            this.assetSelect = DAV.I(136625);
            if (version.Major >= 8)
            {
                this.assetSelect = BTV.I(this.assetSelect, DAV.I(137631));
            }
            string str = BTV.I(this.assetSelect, DAV.I(137835));
            this.livePhotosQuery = BTV.I(str, DAV.I(138057));
            this.assetQuery = BTV.I(this.assetSelect, DAV.I(137835));
            this.assetsByTypeQuery = BTV.I(this.assetQuery, DAV.I(138154));
            this.assetByUidQuery = BTV.I(this.assetQuery, DAV.I(138362));
            this.legacyAlbumAssetsQuery = BTV.I(this.assetSelect, DAV.I(138455));
            this.albumAssetsBaseQuery = BTV.I(this.assetSelect, DAV.I(138997));
            this.albumAssetsQuery = BTV.I(this.albumAssetsBaseQuery, DAV.I(139281));
            this.legacyCameraRollQuery = BTV.I(this.assetQuery, DAV.I(139649));
            this.cameraRollQuery = BTV.I(this.assetQuery, DAV.I(140197));
            this.deletedAssetsQuery = BTV.I(this.assetQuery, DAV.I(140789));
            string refSelect = DAV.I(140904);
            this.albumRefsBaseQuery = BTV.I(refSelect, DAV.I(141128));
            this.albumRefsQuery = BTV.I(this.albumRefsBaseQuery, DAV.I(141598));
            this.selfiesQuery = BTV.I(this.assetQuery, DAV.I(141671));
            this.favoritesQuery = BTV.I(this.assetQuery, DAV.I(141857));
            this.subtypeAssetsQuery = BTV.I(this.assetQuery, DAV.I(141999));
            this.videosQuery = BTV.I(this.assetQuery, DAV.I(142157));
            this.burstAssetsQuery = BTV.I(this.assetQuery, DAV.I(142299));
            this.importsQuery = BTV.I(this.assetQuery, DAV.I(142647));
            this.additionalQuery = BTV.I(this.assetQuery, DAV.I(142781));
            this.placesQuery = BTV.I(this.assetQuery, DAV.I(143121));
            this.personAssetsQuery = BTV.I(this.assetQuery, DAV.I(143313));
            this.depthEffectQuery = BTV.I(this.assetQuery, DAV.I(143537));
        }

        /// <summary>
        /// Values compared with AlbumRow.kind. DL and both Fill methods switch on them.
        /// </summary>
        private enum AlbumKind
        {
            Unknown = 0,
            Album = 2,
            SpecialAlbum = 15,
            CameraRoll = 1000,
            RootAlbum = 3999,
            SharedAlbum = 1550,
            SharedAlbumOther = 1551,
            SyncedPhotos = 1500,
            SyncedAlbum = 1505,
            PhotoStream = 1552,
            SmartFolder = 1603,
            RecentlyDeleted = -6,
            Generated = -12,
            DepthEffect = -14
        }

        /// <summary>
        /// Values of the assetype column. The two Fill methods map them to categories.
        /// </summary>
        private enum AssetType
        {
            Local = 0,
            Synced = 2,
            Imported = 3,
            SyncedAlbumItem = 4,
            Saved = 5,
            Shared = 6,
            PhotoStream = 256
        }

        /// <summary>
        /// Values compared with AlbumRow.subtype in the group Fill. The positive values match those
        /// that GetGroupAssets passes to GetSubtypeAssets.
        /// </summary>
        private enum AlbumSubtype
        {
            None = 0,
            Selfies = -5,
            Panoramas = 1,
            Videos = -1,
            LivePhotos = 2,
            SlowMotion = 101,
            TimeLapse = 102,
            Bursts = -7,
            Screenshots = 10,
            Imports = -8,
            Other = -9,
            Favorites = -10,
            Places = -11,
            Person = -12,
            DepthEffect = -14
        }

        /// <summary>
        /// A video row can still be reported as PhotoMedia, depending on its file extension.
        /// </summary>
        private enum AssetKind
        {
            Photo = 0,
            Video = 1
        }

        private class CameraTypeRow
        {
            public int cameratype;
        }

        private class PersonIdRow
        {
            public int pid;
        }

        private class BurstIdRow
        {
            public string burstsuuid;
        }

        /// <summary>
        /// Field names mirror the Z_PRIMARYKEY aliases id, name, max and super. Only name and super
        /// are read by EnsurePrimaryKeys.
        /// </summary>
        private class PrimaryKeyRow
        {
            public int id;
            public string name;
            public int super;
            public int max;
        }

        /// <summary>
        /// One album or synthetic group row. The kind column and, for groups, the subtype column
        /// decide how Fill labels it.
        /// </summary>
        private class AlbumRow
        {
            public int id;
            public object uid;
            public AlbumKind kind;
            public AlbumSubtype subtype;
            public string title;
            public int photocount;
            public int keyphoto;
            public object keyphotouid;
            public int icloudstate;

            /// <summary>
            /// Copies the common fields first, then lets the kind override them. Generated and
            /// recently deleted rows get fixed ids (-12 and -6) and a new random uid on every call,
            /// so their uid changes between listings. Unknown kinds get WRV.Z and NoCategory.
            /// </summary>
            public void Fill(EIV.YIV album)
            {
                album.I = this.id;
                album.rk = FormatId(this.uid);
                album.DL = this.title;
                album.Z = FormatId(this.keyphotouid);
                switch (this.kind)
                {
                    case AlbumKind.Generated:
                        album.I = -12;
                        album.rk = CYN.I(Guid.NewGuid());
                        album.rm = WRV.I;
                        album.rl = PhotoCategory;
                        album.DL = RCR.I(DAV.I(126706), DAV.I(126727));
                        break;

                    case AlbumKind.RecentlyDeleted:
                        album.I = -6;
                        album.rk = CYN.I(Guid.NewGuid());
                        album.rm = WRV.I;
                        album.rl = RecentlyDeletedCategory;
                        album.DL = RCR.I(DAV.I(126634), DAV.I(126673));
                        break;

                    case AlbumKind.RootAlbum:
                        album.rl = PhotoCategory;
                        album.rm = WRV.I;
                        // The root album gets one localized title when icloudstate is 0 and a
                        // second title for any other value.
                        if (this.icloudstate == 0)
                        {
                            album.DL = RCR.I(DAV.I(126787), DAV.I(126826));
                        }
                        else
                        {
                            album.DL = RCR.I(DAV.I(126787), DAV.I(144069));
                        }
                        break;

                    case AlbumKind.CameraRoll:
                        album.rl = PhotoCategory;
                        album.rm = WRV.I;
                        album.DL = RCR.I(DAV.I(126787), DAV.I(126826));
                        break;

                    case AlbumKind.SyncedAlbum:
                        album.rl = SyncedAlbumCategory;
                        album.rm = WRV.I;
                        break;

                    case AlbumKind.SyncedPhotos:
                        album.rl = SyncedCategory;
                        album.rm = WRV.I;
                        album.DL = RCR.I(DAV.I(144090), DAV.I(144121));
                        break;

                    case AlbumKind.PhotoStream:
                        // A photo stream album always gets id 0, whatever its database id is.
                        album.I = 0;
                        album.rl = AlbumCategory;
                        album.rm = WRV.I;
                        album.DL = RCR.I(DAV.I(126367), DAV.I(144152));
                        break;

                    default:
                        album.rm = WRV.Z;
                        album.rl = NoCategory;
                        break;
                }
            }

            /// <summary>
            /// Checks the kind first. Shared, album, special and smart-folder kinds return early,
            /// so their subtype is ignored; for example, a row with kind Album and subtype
            /// Favorites becomes an AlbumGroup. Other rows are labeled by subtype with fixed ids
            /// and uids. Unmatched subtypes get a random uid, kc WRV.I and AlbumGroup.
            /// </summary>
            public void Fill(ZPV.HPV group)
            {
                group.I = this.id;
                group.ka = FormatId(this.uid);
                group.DL = this.title;
                group.LL = FormatId(this.keyphotouid);
                switch (this.kind)
                {
                    case AlbumKind.SharedAlbum:
                        group.kd = AlbumCategory;
                        group.kb = SharedGroup;
                        group.kc = WRV.Z;
                        return;

                    case AlbumKind.SharedAlbumOther:
                        group.kd = AlbumCategory;
                        group.kb = SharedOtherGroup;
                        group.kc = WRV.Z;
                        return;

                    case AlbumKind.Album:
                        group.kd = AlbumCategory;
                        group.kb = AlbumGroup;
                        group.kc = WRV.Z;
                        return;

                    case AlbumKind.SpecialAlbum:
                        group.kd = AlbumCategory;
                        group.kb = SpecialGroup;
                        group.kc = WRV.Z;
                        return;

                    case AlbumKind.SmartFolder:
                        group.ka = DAV.I(144177);
                        group.kb = SmartFolderGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(144250), DAV.I(144279));
                        return;
                }
                switch (this.subtype)
                {
                    case AlbumSubtype.DepthEffect:
                        group.I = -14;
                        group.ka = DAV.I(144300);
                        group.kb = DepthEffectGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(144373), DAV.I(144404));
                        break;

                    case AlbumSubtype.Person:
                        group.kb = PersonGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        // An unnamed person is titled by formatting the photo count into a fixed
                        // text.
                        if (!string.IsNullOrEmpty(this.title))
                        {
                            group.DL = this.title;
                        }
                        else
                        {
                            group.DL = string.Format(DAV.I(144427), this.photocount);
                        }
                        break;

                    case AlbumSubtype.Places:
                        group.I = -11;
                        group.ka = DAV.I(144446);
                        group.kb = PlacesGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(144519), DAV.I(144540));
                        break;

                    case AlbumSubtype.Favorites:
                        group.I = -10;
                        group.ka = DAV.I(144553);
                        group.kb = FavoritesGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(144626), DAV.I(144653));
                        break;

                    case AlbumSubtype.Selfies:
                        group.I = -5;
                        group.ka = DAV.I(144672);
                        group.kb = SelfiesGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(144745), DAV.I(144768));
                        break;

                    case AlbumSubtype.Panoramas:
                        group.I = -1;
                        group.ka = DAV.I(144783);
                        group.kb = PanoramasGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(144856), DAV.I(144883));
                        break;

                    case AlbumSubtype.Videos:
                        group.I = -7;
                        group.ka = DAV.I(144902);
                        group.kb = VideosGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(144975), DAV.I(144996));
                        break;

                    case AlbumSubtype.SlowMotion:
                        group.I = -3;
                        group.ka = DAV.I(145009);
                        group.kb = SlowMotionGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(145082), DAV.I(145101));
                        break;

                    case AlbumSubtype.TimeLapse:
                        group.I = -4;
                        group.ka = DAV.I(145114);
                        group.kb = TimeLapseGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(145187), DAV.I(145214));
                        break;

                    case AlbumSubtype.Bursts:
                        group.I = -8;
                        group.ka = DAV.I(145235);
                        group.kb = BurstsGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(145308), DAV.I(145329));
                        break;

                    case AlbumSubtype.Imports:
                        group.I = -9;
                        group.ka = DAV.I(145467);
                        group.kb = ImportsGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(145540), DAV.I(145567));
                        break;

                    case AlbumSubtype.LivePhotos:
                        // Live photos get id -11, the same id as places. Group dispatch in
                        // GetGroupAssets uses the group code instead.
                        group.I = -11;
                        group.ka = DAV.I(145586);
                        group.kb = LivePhotosGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(145659), DAV.I(145688));
                        break;

                    case AlbumSubtype.Screenshots:
                        group.I = -2;
                        group.ka = DAV.I(145342);
                        group.kb = ScreenshotsGroup;
                        group.kc = WRV.Z;
                        group.kd = PhotoCategory;
                        group.DL = RCR.I(DAV.I(145415), DAV.I(145444));
                        break;

                    default:
                        group.ka = CYN.I(Guid.NewGuid());
                        group.kc = WRV.I;
                        group.kd = NoCategory;
                        group.kb = AlbumGroup;
                        break;
                }
            }
        }

        /// <summary>
        /// One asset reference inside a group. Fill gives each item a new random id, so repeated
        /// calls never yield equal ids.
        /// </summary>
        private class AssetRefRow
        {
            public int id;
            public object uid;
            public int order;
            public AssetType assetype;

            public void Fill(EPV.YPV item)
            {
                item.I = CYN.I(Guid.NewGuid());
                item.kh = this.order;
                item.Z = FormatId(this.uid);
                // Local, imported and saved assets count as photos. Any type not listed falls back
                // to AlbumCategory.
                switch (this.assetype)
                {
                    case AssetType.PhotoStream:
                        item.ki = AlbumCategory;
                        break;

                    case AssetType.Local:
                    case AssetType.Imported:
                    case AssetType.Saved:
                        item.ki = PhotoCategory;
                        break;

                    case AssetType.Synced:
                        item.ki = SyncedCategory;
                        break;

                    case AssetType.SyncedAlbumItem:
                        item.ki = SyncedAlbumCategory;
                        break;

                    case AssetType.Shared:
                        item.ki = SharedCategory;
                        break;

                    default:
                        item.ki = AlbumCategory;
                        break;
                }
            }
        }

        /// <summary>
        /// One asset row with file, date, size, location and adjustment columns, mapped into
        /// CIV.FIV.
        /// </summary>
        private class AssetRow
        {
            public int id;
            public object uid;
            public string title;
            public string filename;
            public string directory;
            public long filesize;
            public AssetKind kind;
            public double addeddbTime;
            public double datecreated;
            public double datemodified;
            public AssetType assetype;
            public int thumbnailIndex;
            public byte[] locationdata;
            public int width;
            public int height;
            public int complete;
            public double duration;
            public string originalfilename;
            public int isadjustments;

            /// <summary>
            /// Maps the row into an asset and derives the path, the extension without its dot, the
            /// storage location, the media type and the coordinates. The storage check uses the
            /// plain directory and filename path before any adjustment rewrite.
            /// </summary>
            public void Fill(CIV.FIV asset)
            {
                asset.I = this.id;
                asset.rq = FormatId(this.uid);
                asset.DL = this.title;
                asset.LL = this.filename;
                asset.WL = this.originalfilename;
                // A fresh asset normally has an empty Z, so it is taken from the filename. The
                // adjusted path at the end reuses it.
                if (string.IsNullOrEmpty(asset.Z))
                {
                    asset.Z = NKN.Z(this.filename);
                }
                asset.rr = NKN.Z(this.directory, this.filename);
                if (!string.IsNullOrEmpty(this.filename))
                {
                    asset.QL = NKN.QL(this.filename).TrimStart(new char[] { '.' });
                }
                // Except for photo stream assets, a path without the expected prefix is marked as
                // outside storage and loses the file flag.
                if ((this.assetype != AssetType.PhotoStream) && !asset.rr.StartsWith(DAV.I(145709)))
                {
                    asset.sb = OutsideStorage;
                    asset.sf &= ~FileFlag;
                }
                asset.rt = this.addeddbTime;
                asset.ru = this.datecreated;
                asset.rv = this.datemodified;
                asset.rs = this.filesize;
                asset.sd = this.thumbnailIndex;
                asset.rz = new Size(this.width, this.height);
                asset.ry = this.duration;
                // Location must be exactly 16 bytes, read as two doubles at offsets 0 and 8 in
                // machine byte order. A null value or any other length sets both coordinates to
                // positive infinity.
                if ((this.locationdata != null) && (this.locationdata.Length == 16))
                {
                    asset.rx = BitConverter.ToDouble(this.locationdata, 0);
                    asset.rw = BitConverter.ToDouble(this.locationdata, 8);
                }
                else
                {
                    asset.rx = double.PositiveInfinity;
                    asset.rw = double.PositiveInfinity;
                }
                switch (this.kind)
                {
                    case AssetKind.Photo:
                        asset.sc = PhotoMedia;
                        break;

                    case AssetKind.Video:
                        if (string.Equals(asset.QL, DAV.I(145718), StringComparison.OrdinalIgnoreCase))
                        {
                            asset.sc = PhotoMedia;
                        }
                        else
                        {
                            asset.sc = VideoMedia;
                        }
                        break;
                }
                // Assets that were not marked outside storage above are given device storage.
                if (asset.sb != OutsideStorage)
                {
                    asset.sb = DeviceStorage;
                }
                asset.sg = this.isadjustments;
                // A nonzero adjustment flag replaces rr with a five-part path built from the
                // directory, asset.Z and LL.
                if (asset.sg != 0)
                {
                    asset.rr = KEN.Z(new string[] { DAV.I(145725), this.directory, asset.Z, DAV.I(145766), asset.LL });
                }
            }

            /// <summary>
            /// Like AssetRefRow.Fill, but with no order. Saved assets are not listed here, so they
            /// fall through to AlbumCategory instead of PhotoCategory.
            /// </summary>
            public void Fill(EPV.YPV item)
            {
                item.I = CYN.I(Guid.NewGuid());
                item.Z = FormatId(this.uid);
                switch (this.assetype)
                {
                    case AssetType.PhotoStream:
                        item.ki = AlbumCategory;
                        return;

                    case AssetType.Local:
                    case AssetType.Imported:
                        item.ki = PhotoCategory;
                        return;

                    case AssetType.Synced:
                        item.ki = SyncedCategory;
                        return;

                    case AssetType.SyncedAlbumItem:
                        item.ki = SyncedAlbumCategory;
                        return;

                    case AssetType.Shared:
                        item.ki = SharedCategory;
                        return;
                }
                item.ki = AlbumCategory;
            }
        }
    }
}

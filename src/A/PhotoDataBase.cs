/*
 * Reads albums, assets and media items out of a SQLite photo library for one device OS version and
 * maps its rows into the program's album, asset and media-item types. The constructor builds every
 * query string once in BuildQueries from the version's major number, and most query methods also
 * choose a legacy or newer query by that number, returning null where the version is below the
 * method's threshold. EnsurePrimaryKeys reads a key table once and caches two super-entity
 * numbers, which string.Format fills into the album, all-asset and burst queries, so it must run
 * before those strings are formatted. Private row classes receive the query results, and their
 * CopyTo methods turn raw kinds, subtypes and types into the public categories, including smart
 * albums with fixed negative ids. GetAlbums, GetAssinAlbum and GetResourceListInAlbum catch a
 * failing row, pass it to VPK.I and carry on with the rest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using ZALRELIN.Device;

namespace A
{
    internal class PhotoDataBase : EWF, IDisposable
    {
        #region internal types

        /// <summary>
        /// Values read into AssetRow.kind. AssetRow.CopyTo maps Kind2 to audio and Kind0 to video,
        /// and maps Kind1 to video or image by comparing asset.DB with a fixed string.
        /// </summary>
        enum AssetKind
        {
            Kind0 = 0,
            Kind1 = 1,
            Kind2 = 2,
        }
        /// <summary>
        /// Values read into AssetRow.assetype and ResourceRow.assetype. System (256) is the number
        /// QueryAssets binds for stream albums. The CopyTo methods map each member to an EYH
        /// category, and any number not listed falls to EYH.Stream.
        /// </summary>
        enum AssetType
        {
            Type0 = 0,
            Type2 = 2,
            Type3 = 3,
            Type4 = 4,
            Type5 = 5,
            Type6 = 6,
            System = 256,
        }
        /// <summary>
        /// Read into AlbumRow.subtype and AssetRow.kindsubtype. AlbumRow.CopyTo(JRF.IRF) looks at
        /// the subtype only when the album kind matches none of its explicit cases, and
        /// AssetRow.CopyTo flags a Subtype2 asset as a burst.
        /// </summary>
        enum KindSubtype
        {
            None = 0,
            Selfies = -5,
            Subtype1 = 1,
            Videos = -1,
            Subtype2 = 2,
            Subtype101 = 101,
            Subtype102 = 102,
            Bursts = -7,
            Subtype10 = 10,
            Imports = -8,
            Other = -9,
            Favorites = -10,
            Places = -11,
            People = -12,
            DepthEffect = -14,
            Animated = -15,
        }
        /// <summary>
        /// Public because GetAlbumType returns it. QueryAlbumType returns Kind1552 when its lookup
        /// throws. GetAlbums keeps only the first Kind1000 or Kind3999 album and only the first
        /// Kind1552 album.
        /// </summary>
        public enum AlbumKind
        {
            None = 0,
            Kind2 = 2,
            Kind15 = 15,
            Kind1000 = 1000,
            Kind3999 = 3999,
            Kind1550 = 1550,
            Kind1551 = 1551,
            Kind1500 = 1500,
            Kind1505 = 1505,
            Kind1552 = 1552,
            Kind1603 = 1603,
            RecentlyDeleted = -6,
            People = -12,
            DepthEffect = -14,
            Animated = -15,
        }
        #endregion internal types

        /// <summary>
        /// Fixed at construction. Its Major number chooses the query variants all through the class
        /// and must match the version BuildQueries composed the strings for.
        /// </summary>
        private Version iosversion;
        /// <summary>
        /// Every query in the class goes through this one ZKK instance. Dispose(true) releases it,
        /// so no method may be called after Dispose.
        /// </summary>
        private ZKK sqlDb;
        private string databasePath;
        /// <summary>
        /// Null until EnsurePrimaryKeys fills it. The null check makes the key table load at most
        /// once for each instance, and only once the database file exists.
        /// </summary>
        private List<PrimaryKeyRow> primaryKeys;
        /// <summary>
        /// Stays 0 until EnsurePrimaryKeys finds a matching key row. It is passed as argument {0}
        /// when string.Format fills albumAssetSql, albumResourceSql, legacyAlbumAssetSql,
        /// allAssetSql, legacyAllAssetSql and burstResourceSql.
        /// </summary>
        private int primarySuperEntity;
        /// <summary>
        /// Stays 0 when no row matches the secondary name. It is passed as argument {1} to the same
        /// string.Format calls as primarySuperEntity.
        /// </summary>
        private int secondarySuperEntity;

        /// <summary>
        /// Each of these strings is set once in BuildQueries. Several are composed from earlier
        /// ones, so BuildQueries must set them in dependency order.
        /// </summary>
        private string assetSelectSql;
        private string assetFromSql;
        private string filteredAssetSql;
        private string assetByUidSql;
        private string legacyAlbumAssetSql;
        private string albumJoinSql;
        private string albumAssetSql;
        private string legacyAllAssetSql;
        private string allAssetSql;
        private string deletedAssetSql;
        private string resourceFromSql;
        private string albumResourceSql;
        private string subtypeResourceSql;
        private string selfieResourceSql;
        private string favoriteResourceSql;
        private string videoResourceSql;
        private string burstResourceSql;
        private string importResourceSql;
        private string placesResourceSql;
        private string personResourceSql;
        private string depthEffectResourceSql;
        private string animatedResourceSql;

        /// <summary>
        /// The uid given to the stream album that GetAlbums creates when the database returned no
        /// Kind1552 album.
        /// </summary>
        private readonly string photoStreamAlbumUid = VZF.I(164570);
        /// <summary>
        /// The uid given to the id -2 library album that GetAlbums puts first when no Kind1000 or
        /// Kind3999 album was seen.
        /// </summary>
        private readonly string importedAlbumUid = VZF.I(164643);

        /// <summary>
        /// The connection is created before BuildQueries, and BuildQueries runs in the constructor
        /// so every query field is set before any public method can use it. The key table is read
        /// later, on first use, by EnsurePrimaryKeys.
        /// </summary>
        public PhotoDataBase(string path, Version version)
        {
            this.databasePath = path;
            this.iosversion = version;
            this.sqlDb = new ZKK(path, SQLiteDateFormats.UnixEpoch, DateTimeKind.Unspecified);
            BuildQueries(version);
        }

        #region Destructor / IDisposable

        /// <summary>
        /// The finalizer calls Dispose(false), which releases nothing, because other managed
        /// objects such as sqlDb may already have been finalized by then.
        /// </summary>
        ~PhotoDataBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the connection and suppresses the finalizer, because nothing is left for it to
        /// release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path touches sqlDb. The null check covers the case where the ZKK
        /// constructor threw and left the field unset.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                if (this.sqlDb != null)
                {
                    this.sqlDb.Dispose();
                }
            }
        }
        #endregion Destructor / IDisposable

        /// <summary>
        /// Loads the key rows once and caches the two super-entity numbers. While the database file
        /// is missing it does nothing and leaves primaryKeys null, so a later call tries again.
        /// Call it before formatting any query that takes primarySuperEntity or
        /// secondarySuperEntity; if it is skipped, both are formatted as 0.
        /// </summary>
        private void EnsurePrimaryKeys()
        {
            if (IsDatabaseExistDevice)
            {
                if (primaryKeys == null)
                {
                    // primaryKeys is assigned before the lookups, so even when no name matches the
                    // table is not read again, and the super-entity fields keep their last values,
                    // 0 by default.
                    primaryKeys = QueryPrimaryKeys();
                    // List.Find returns the first matching row. The alternate name is tried only
                    // when the primary name is absent, and it goes into the same field.
                    PrimaryKeyRow entry = primaryKeys.Find(MatchesPrimaryEntity);
                    if (entry != null)
                    {
                        primarySuperEntity = entry.super;
                    }
                    else
                    {
                        entry = primaryKeys.Find(MatchesAlternatePrimaryEntity);
                        if (entry != null)
                        {
                            primarySuperEntity = entry.super;
                        }
                    }
                    // The secondary lookup does not depend on the primary one, so either number
                    // can be found while the other stays 0.
                    entry = primaryKeys.Find(MatchesSecondaryEntity);
                    if (entry != null)
                    {
                        secondarySuperEntity = entry.super;
                    }
                }
            }
        }

        /// <summary>
        /// A predicate for List.Find. The name comparison ignores case under the current culture,
        /// so culture-specific casing rules apply.
        /// </summary>
        private bool MatchesPrimaryEntity(PrimaryKeyRow row)
        {
            return string.Equals(row.name, VZF.I(147003), StringComparison.CurrentCultureIgnoreCase);
        }

        private bool MatchesAlternatePrimaryEntity(PrimaryKeyRow row)
        {
            return string.Equals(row.name, VZF.I(147022), StringComparison.CurrentCultureIgnoreCase);
        }

        private bool MatchesSecondaryEntity(PrimaryKeyRow row)
        {
            return string.Equals(row.name, VZF.I(147053), StringComparison.CurrentCultureIgnoreCase);
        }

        #region public methods

        /// <summary>
        /// Checks the file system on every read instead of caching the answer. EnsurePrimaryKeys
        /// uses it to put off loading the key table until the file is present.
        /// </summary>
        public bool IsDatabaseExistDevice
        {
            get
            {
                return System.IO.File.Exists(databasePath);
            }
        }

        /// <summary>
        /// Convert.ToInt32 narrows whatever sqlDb.I returns for the count query. A value outside
        /// the Int32 range throws OverflowException instead of wrapping around.
        /// </summary>
        public int TotalAssets()
        {
            return Convert.ToInt32(this.sqlDb.I(VZF.I(147064)));
        }

        /// <summary>
        /// A public entry to QueryAlbumType. When the lookup fails it returns Kind1552, not an
        /// exception.
        /// </summary>
        public AlbumKind GetAlbumType(string id)
        {
            return QueryAlbumType(id);
        }
        /// <summary>
        /// 获取相册列表
        /// </summary>
        /// <returns></returns>
        public IList<YVF.XVF> GetAlbums()
        {
            List<YVF.XVF> alist = new List<YVF.XVF>();

            // These two variables remember the first Kind1552 album and the first Kind1000 or
            // Kind3999 album seen in the loop. They decide which later albums of the same kind are
            // skipped, and which placeholders are created after the loop.
            YVF.XVF preAlbumbrokersheet = null;
            YVF.XVF previousIosmediaalbum = null;

            // The people album is appended to the list QueryAlbums returned, so it is handled last
            // and goes through the same switch.
            IList<AlbumRow> systemAlbumList = QueryAlbums();
            AlbumRow peopleAlbum = QueryPeopleAlbum();
            if (peopleAlbum != null)
            {
                systemAlbumList.Add(peopleAlbum);
            }
            foreach (AlbumRow album in systemAlbumList)
            {
                try
                {
                    YVF.XVF iosalbum = new YVF.XVF();

                    album.CopyTo(iosalbum);

                    // CopyTo has already set a title for People, RecentlyDeleted and Kind1552
                    // albums. The title checks here only supply the same default again when that
                    // title came out empty.
                    switch (album.kind)
                    {
                        case AlbumKind.People:
                            if (string.IsNullOrEmpty(iosalbum.AB))
                            {
                                iosalbum.AB = BJN.I(VZF.I(147223), VZF.I(147244));
                            }
                            break;
                        case AlbumKind.RecentlyDeleted:
                            if (album.photocount == 0)
                            {
                                // An empty RecentlyDeleted album is dropped. Because continue
                                // skips the add below, it never reaches the list.
                                continue;
                            }

                            if (string.IsNullOrEmpty(iosalbum.AB))
                            {
                                iosalbum.AB = BJN.I(VZF.I(147151), VZF.I(147190));
                            }
                            break;
                        case AlbumKind.Kind1000:
                        case AlbumKind.Kind3999:
                            if (previousIosmediaalbum != null)
                            {
                                // Only the first library-kind album is kept, so when both a
                                // Kind1000 and a Kind3999 row exist, whichever QueryAlbums
                                // returned first wins.
                                continue;
                            }

                            previousIosmediaalbum = iosalbum;
                            break;
                        case AlbumKind.Kind1552:
                            if (preAlbumbrokersheet != null)
                            {
                                // Later Kind1552 rows are skipped the same way. The first one also
                                // blocks the stream placeholder that is created after the loop.
                                continue;
                            }

                            if (string.IsNullOrEmpty(iosalbum.AB))
                            {
                                iosalbum.AB = BJN.I(VZF.I(146764), VZF.I(146797));
                            }

                            preAlbumbrokersheet = iosalbum;
                            break;
                        default:
                            break;
                    }
                    // An album is added only when CopyTo left aak at 0 and it has a title or a
                    // non-zero photo count. CopyTo sets aak to FWF.I for the library, stream,
                    // deleted, shared, event and people kinds and to FWF.Z for the rest, so
                    // whether those albums are added depends on which of the two is 0.
                    if (iosalbum.aak == 0)
                    {
                        if (!string.IsNullOrEmpty(iosalbum.AB) || album.photocount != 0)
                            alist.Add(iosalbum);
                    }
                }
                catch (Exception ex)
                {
                    // A row whose conversion throws is passed to VPK.I together with its title,
                    // and the loop goes on with the next album.
                    VPK.I(string.Format(VZF.I(147257), album.title), ex);
                }
            }
            // When no Kind1552 row was kept, a stream album with id -1 is created. It goes at
            // index 1 when a library album exists, because that album is moved to index 0 below,
            // and at index 0 otherwise.
            if (preAlbumbrokersheet == null)
            {
                preAlbumbrokersheet = new YVF.XVF(-1, photoStreamAlbumUid, BJN.I(VZF.I(146764), VZF.I(146797)), EYH.Stream, FWF.I);
                if (previousIosmediaalbum != null)
                {
                    alist.Insert(1, preAlbumbrokersheet);
                }
                else
                {
                    alist.Insert(0, preAlbumbrokersheet);
                }
            }
            if (previousIosmediaalbum != null)
            {
                // List.Remove does nothing when the album was never added above, because of the
                // aak check, so this both moves and inserts the library album at the front. It is
                // skipped when alist has one entry or the album is already first.
                if (alist.Count > 1 && alist[0] != previousIosmediaalbum)
                {
                    alist.Remove(previousIosmediaalbum);
                    alist.Insert(0, previousIosmediaalbum);
                }
            }
            else if (previousIosmediaalbum == null)
            {
                // With no library album from the database, a placeholder with id -2 is put first.
                // For example, with no Kind1000, Kind3999 or Kind1552 rows, the stream album is
                // inserted at 0 and then this one at 0, giving the list [library -2, stream -1,
                // …].
                preAlbumbrokersheet = new YVF.XVF(-2, importedAlbumUid, BJN.I(VZF.I(147304), VZF.I(147343)), EYH.Library, FWF.I);
                alist.Insert(0, preAlbumbrokersheet);
            }

            return alist;
        }

        /// <summary>
        /// Turns AlbumRow results into JRF.IRF albums, skipping null rows. A row is kept only when
        /// CopyTo set rc to FWF.Z, so subtype albums that fell to the default branch are left out.
        /// </summary>
        private IList<JRF.IRF> ConvertAlbums(List<AlbumRow> alists)
        {
            // The counter counts untitled People rows within this one call. GetAlbumList calls
            // ConvertAlbums twice, so the numbering starts again at 1 for each list.
            Int32 videocount = 0;
            List<JRF.IRF> list = new List<JRF.IRF>();
            foreach (AlbumRow item in alists)
            {
                if (item != null)
                {

                    try
                    {
                        JRF.IRF album = new JRF.IRF();
                        item.CopyTo(album);
                        // A People album whose raw title is empty gets a numbered name. For
                        // example, the first two untitled person rows get the numbers 1 and 2
                        // through string.Format, and the count goes up even for rows the rc check
                        // later drops.
                        if (album.rb == GCI.People)
                        {
                            if (string.IsNullOrEmpty(item.title))
                            {
                                videocount = videocount + 1;
                                album.AB = string.Format(VZF.I(147366), videocount);
                            }
                        }
                        if (album.rc == FWF.Z)
                        {
                            // Kind1603 albums and albums of kind DepthEffect are dropped when they
                            // hold no photos. Other kinds are kept even when empty.
                            if ((item.kind == AlbumKind.Kind1603 || item.kind == AlbumKind.DepthEffect) && item.photocount == 0)
                            { continue; }
                            list.Add(album);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing row is passed to VPK.I and skipped, so the list holds all the
                        // other albums.
                        VPK.I(VZF.I(147385), ex);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Collects the special albums in a fixed order: people, live, depth effect, animated,
        /// screen recording, camera types, trash, photo stream, each person, then favorites.
        /// ConvertAlbums then filters and maps them.
        /// </summary>
        private IList<JRF.IRF> GetSystemAlbums()
        {
            List<AlbumRow> systemAlbums = new List<AlbumRow>();

            AlbumRow PeopleNamedAlbum = QueryPeopleNamedAlbum();
            if (PeopleNamedAlbum != null)
            {
                // Most entries here need at least one photo. The photo stream, person and favorite
                // albums are added whatever their count.
                if (PeopleNamedAlbum.photocount > 0)
                {
                    systemAlbums.Add(PeopleNamedAlbum);
                }

            }
            AlbumRow LivePhotoAlbumItem = QueryLivePhotoAlbum();
            if (LivePhotoAlbumItem != null && LivePhotoAlbumItem.photocount > 0)
            {
                systemAlbums.Add(LivePhotoAlbumItem);
            }
            AlbumRow DepthEffectAlbumItem = QueryDepthEffectAlbum();
            if (DepthEffectAlbumItem != null && DepthEffectAlbumItem.photocount > 0)
            {
                systemAlbums.Add(DepthEffectAlbumItem);
            }
            AlbumRow AnimatedAlbumItem = QueryAnimatedAlbum();
            if (AnimatedAlbumItem != null && AnimatedAlbumItem.photocount > 0)
            {
                systemAlbums.Add(AnimatedAlbumItem);
            }
            AlbumRow ScreenRecordingAlbumItem = QueryScreenRecordingAlbum();
            if (ScreenRecordingAlbumItem != null && ScreenRecordingAlbumItem.photocount > 0)
            {
                systemAlbums.Add(ScreenRecordingAlbumItem);
            }
            // QueryCameraTypeAlbums returns null below version 8 or when no camera types exist, so
            // the null check must stay.
            IList<AlbumRow> cameraTypeAlbumList = QueryCameraTypeAlbums();
            if (cameraTypeAlbumList != null)
            {
                foreach (AlbumRow cameraTypeAlbum in cameraTypeAlbumList)
                {
                    if (cameraTypeAlbum.photocount > 0)
                    {
                        systemAlbums.Add(cameraTypeAlbum);
                    }
                }
            }
            AlbumRow TrashItem = QueryTrashAlbum();
            if (TrashItem != null && TrashItem.photocount > 0)
            {
                systemAlbums.Add(TrashItem);
            }
            AlbumRow photostream = QueryPhotoStreamAlbum();
            if (photostream != null)
            {
                systemAlbums.Add(photostream);
            }
            // Person albums come back as a list, null below version 10. The count check in
            // ConvertAlbums does not apply to them, so empty persons still appear.
            IList<AlbumRow> personAlbums = QueryPersonAlbums();
            if (personAlbums != null)
            {
                foreach (AlbumRow item in personAlbums)
                {
                    systemAlbums.Add(item);
                }
            }
            AlbumRow favoriteItem = QueryFavoriteAlbum();
            if (favoriteItem != null)
            {
                systemAlbums.Add(favoriteItem);
            }

            return ConvertAlbums(systemAlbums);
        }
        /// <summary>
        /// 获取所有的相册列表(先获取系统相册，再获取用户创建的相册列表）
        /// </summary>
        /// <returns></returns>
        public IList<JRF.IRF> GetAlbumList()
        {
            List<JRF.IRF> JRFIRFlists = new List<JRF.IRF>();
            List<AlbumRow> albumitemList = new List<AlbumRow>();
            // The user albums are read before the system albums, but the system albums are added
            // to the result first. The returned order is system albums and then user albums, each
            // list converted separately.
            albumitemList.AddRange(QueryAlbums());
            JRFIRFlists.AddRange(GetSystemAlbums());

            JRFIRFlists.AddRange(ConvertAlbums(albumitemList));

            return JRFIRFlists;
        }

        /// <summary>
        /// 获取一个相册里的所有资源列表
        /// </summary>
        /// <param name="album"></param>
        /// <returns></returns>
        public IList<BWF.AWF> GetAssinAlbum(YVF album)
        {
            List<BWF.AWF> iosassetlist = new List<BWF.AWF>();
            // QueryAssets picks the query from album.Category, and the rows come back in whatever
            // order that query returns them.
            IList<AssetRow> assetItemList = QueryAssets(album);
            foreach (AssetRow assetitem in assetItemList)
            {
                try
                {
                    BWF.AWF iosasset = new BWF.AWF();
                    assetitem.CopyTo(iosasset);
                    // Assets shown in the deleted album have their Live flag cleared, so a deleted
                    // live photo is listed without its Live flag. Assets reached through other
                    // albums keep it.
                    if (album.Category == EYH.Deleted)
                    {
                        if ((iosasset.abe & QXH.Live) == QXH.Live)
                        {
                            iosasset.abe &= ~QXH.Live;
                        }
                    }

                    iosassetlist.Add(iosasset);

                }
                catch (Exception ex)
                {
                    // A row whose CopyTo throws is passed to VPK.I with its title and left out of
                    // the result.
                    VPK.I(string.Format(VZF.I(147442), assetitem.title), ex);
                }

            }
            return iosassetlist;
        }

        public IList<MRF.LRF> GetResourceListInAlbum(JRF album)
        {
            List<MRF.LRF> iosmediaitemlist = new List<MRF.LRF>();
            // QueryResources decides from album.QU which of the specialised resource queries runs,
            // and album ids go to QueryAlbumResources.
            IList<ResourceRow> resourceItemList = QueryResources(album);
            foreach (ResourceRow resourceitem in resourceItemList)
            {
                try
                {
                    MRF.LRF iosmedia = new MRF.LRF();
                    resourceitem.CopyTo(iosmedia);
                    iosmediaitemlist.Add(iosmedia);
                }
                catch (Exception ex)
                {
                    // The same message format as for assets is used, but with the raw uid object
                    // instead of a title.
                    VPK.I(string.Format(VZF.I(147442), resourceitem.uid), ex);
                }

            }
            return iosmediaitemlist;
        }
        /// <summary>
        /// 获取单个资源
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public BWF.AWF GetAssetInfo(string uid)
        {
            Object objuid = null;
            // Major version 8 and above bind the uid string as it is. Older versions bind the
            // value COK.I makes from it instead.
            if (iosversion.Major >= 8)
            {
                objuid = uid;
            }
            else
            {
                objuid = COK.I(uid);
            }
            // The query runs with a single SQLiteParameter holding the converted uid. Only the
            // first returned row is mapped.
            List<AssetRow> items = sqlDb.I<AssetRow>(assetByUidSql, new SQLiteParameter[] { new SQLiteParameter(VZF.I(63517), objuid) });
            // Null is returned both for a null result and for an empty one, so callers cannot tell
            // the two apart.
            if (items != null)
            {
                if (items.Count > 0)
                {
                    BWF.AWF asset = new BWF.AWF();
                    items[0].CopyTo(asset);
                    return asset;
                }
            }
            return null;
        }

        /// <summary>
        /// 遍历所有资源列表
        /// </summary>
        /// <returns></returns>
        public IList<BWF.AWF> GetAllAssets()
        {
            List<BWF.AWF> iosasset3s = new List<BWF.AWF>();
            IList<AssetRow> quantaassetinfos = QueryAllAssets();
            // Unlike the per-album methods, this loop has no try block, so one row whose CopyTo
            // throws aborts the whole call.
            foreach (AssetRow quantaassetinfo in quantaassetinfos)
            {
                BWF.AWF iosasset = new BWF.AWF();
                quantaassetinfo.CopyTo(iosasset);
                iosasset3s.Add(iosasset);
            }
            // sqlDb.I() runs only after every row has been mapped, and it does not run when
            // mapping throws.
            sqlDb.I();
            return iosasset3s;
        }
        #endregion public methods

        #region private methods

        /// <summary>
        /// Needs major version 8. The first query lists the camera types, and each cameratype
        /// number is formatted into the per-type album query, whose results are concatenated in
        /// order. Returns null when the version is lower or no camera type rows exist.
        /// </summary>
        private IList<AlbumRow> QueryCameraTypeAlbums()
        {
            if (iosversion.Major >= 8)
            {
                List<CameraTypeRow> uid = sqlDb.I<CameraTypeRow>(VZF.I(147489));
                if (uid != null && uid.Count > 0)
                {
                    List<AlbumRow> alllist = new List<AlbumRow>();
                    foreach (CameraTypeRow item in uid)
                    {
                        // cameratype is an int, so string.Format writes only its digits into the
                        // SQL text.
                        string sql = string.Format(VZF.I(147707), item.cameratype);
                        alllist.AddRange(sqlDb.I<AlbumRow>(sql));
                    }
                    return alllist;
                }
            }
            return null;
        }

        /// <summary>
        /// This and the single-album queries below share one pattern: below their threshold they
        /// return null without a query. The thresholds are 8 for animated, depth effect, named
        /// people and people, 9 for live photos, 10 for person, favorite and photo stream, and 11
        /// for screen recordings.
        /// </summary>
        private AlbumRow QueryAnimatedAlbum()
        {
            if (iosversion.Major >= 8)
            {
                return sqlDb.I<AlbumRow>(VZF.I(148163));
            }
            return null;
        }

        private AlbumRow QueryScreenRecordingAlbum()
        {
            if (iosversion.Major >= 11)
            {
                return sqlDb.I<AlbumRow>(VZF.I(148661));
            }
            return null;
        }

        private AlbumRow QueryDepthEffectAlbum()
        {
            if (iosversion.Major >= 8)
            {
                return sqlDb.I<AlbumRow>(VZF.I(149173));
            }
            return null;
        }

        private AlbumRow QueryPeopleNamedAlbum()
        {
            if (iosversion.Major >= 8)
            {
                return sqlDb.I<AlbumRow>(VZF.I(149749));
            }
            return null;
        }

        private AlbumRow QueryLivePhotoAlbum()
        {
            if (iosversion.Major >= 9)
            {
                return sqlDb.I<AlbumRow>(VZF.I(150195));
            }
            return null;
        }

        /// <summary>
        /// Needs major version 10. Each person id from the first query is looked up as one album,
        /// and a null lookup is skipped. Returns null below version 10 or when there are no person
        /// rows, and returns an empty list when every lookup returned null.
        /// </summary>
        private IList<AlbumRow> QueryPersonAlbums()
        {
            if (iosversion.Major >= 10)
            {
                List<PersonRow> albumids = sqlDb.I<PersonRow>(VZF.I(150925));
                if (albumids != null)
                {
                    if (albumids.Count > 0)
                    {
                        List<AlbumRow> owf = new List<AlbumRow>();
                        foreach (PersonRow item in albumids)
                        {
                            // Each lookup binds the person's pid through the same parameter name
                            // that GetAssetInfo and QueryAlbumAssets use.
                            AlbumRow tmp = sqlDb.I<AlbumRow>(VZF.I(151647), new SQLiteParameter[] { new SQLiteParameter(VZF.I(63517), item.pid) });
                            if (tmp != null)
                            {
                                owf.Add(tmp);
                            }
                        }
                        return owf;
                    }
                }
            }
            return null;
        }

        private AlbumRow QueryFavoriteAlbum()
        {
            if (iosversion.Major >= 10)
            {
                return sqlDb.I<AlbumRow>(VZF.I(152409));
            }
            return null;
        }

        private AlbumRow QueryPhotoStreamAlbum()
        {

            if (iosversion.Major >= 10)
            {
                return sqlDb.I<AlbumRow>(VZF.I(153043));
            }
            return null;
        }

        private AlbumRow QueryPeopleAlbum()
        {
            if (iosversion.Major >= 8)
            {
                return sqlDb.I<AlbumRow>(VZF.I(153719));
            }
            return null;
        }

        /// <summary>
        /// Unlike the other album queries, this one has a variant for versions below 8. Any
        /// exception, including one from EnsurePrimaryKeys, is passed to VPK.I and turned into
        /// null, and GetSystemAlbums skips a null result.
        /// </summary>
        private AlbumRow QueryTrashAlbum()
        {
            try
            {
                EnsurePrimaryKeys();
                if (iosversion.Major >= 8)
                {
                    return sqlDb.I<AlbumRow>(VZF.I(154295));
                }
                else
                {
                    return sqlDb.I<AlbumRow>(VZF.I(154921));
                }
            }
            catch (Exception ex)
            {
                VPK.I(VZF.I(155499), ex);
                return null;
            }
        }

        /// <summary>
        /// The value sqlDb.Z returns is cast straight to AlbumKind. Any exception from the call or
        /// from the cast is caught, so a uid with no match or a bad value gives Kind1552.
        /// </summary>
        private AlbumKind QueryAlbumType(string uid)
        {
            try
            {
                String sql = VZF.I(155568);
                return (AlbumKind)sqlDb.Z(sql, new SQLiteParameter[] { new SQLiteParameter(VZF.I(155669), uid) });
            }
            catch (Exception ex)
            {
                VPK.I(JIG.I(VZF.I(155678), ex), UPK.Error);
                return AlbumKind.Kind1552;
            }
        }

        /// <summary>
        /// The only album query with a variant for versions below 8. GetAlbums and GetAlbumList
        /// both start from its result.
        /// </summary>
        private IList<AlbumRow> QueryAlbums()
        {
            if (iosversion.Major >= 8)
            {
                return sqlDb.I<AlbumRow>(VZF.I(155725));
            }
            else
            {
                return sqlDb.I<AlbumRow>(VZF.I(156411));
            }
        }
        /// <summary>
        /// 获取某个专辑下的资源列表
        /// </summary>
        /// <param name="album"></param>
        /// <returns></returns>

        private IList<AssetRow> QueryAssets(YVF album)
        {
            // Four categories have their own queries, and every other category is treated as a
            // concrete album selected by album.NHB.
            switch (album.Category)
            {
                case EYH.Stream:
                    {
                        // 256 is AssetType.System, the same number ResourceRow.CopyTo maps to
                        // EYH.Stream. A non-zero int literal cannot convert to DbType, so it
                        // reaches the object overload without a cast.
                        return sqlDb.I<AssetRow>(filteredAssetSql, new SQLiteParameter[] { new SQLiteParameter(VZF.I(156955), 256) });
                    }
                case EYH.None:
                    {
                        // 0 is the value of AssetType.Type0. It goes in as an object, since a bare
                        // 0 picks the DbType overload and binds no value.
                        return sqlDb.I<AssetRow>(filteredAssetSql, new SQLiteParameter[] { new SQLiteParameter(VZF.I(156955), (object)0) });
                    }
                case EYH.Deleted:
                    {
                        // Deleted assets take no parameter, and their Live flag is cleared
                        // afterwards in GetAssinAlbum.
                        return sqlDb.I<AssetRow>(deletedAssetSql);
                    }
                case EYH.Library:
                    {
                        // The library category returns every asset, the same rows as GetAllAssets
                        // before mapping.
                        return QueryAllAssets();
                    }
                default:
                    {
                        return QueryAlbumAssets(album.NHB);
                    }
            }
        }

        /// <summary>
        /// EnsurePrimaryKeys runs first because both variants are filled with the cached
        /// super-entity numbers. The album id is then bound as a parameter, not formatted into the
        /// text.
        /// </summary>
        private IList<AssetRow> QueryAlbumAssets(int id)
        {
            EnsurePrimaryKeys();
            if (iosversion.Major >= 8)
            {
                string str = string.Format(albumAssetSql, primarySuperEntity, secondarySuperEntity);
                return sqlDb.I<AssetRow>(str, new SQLiteParameter[] { new SQLiteParameter(VZF.I(63517), id) });
            }
            else
            {
                string sql = string.Format(legacyAlbumAssetSql, primarySuperEntity, secondarySuperEntity);
                return sqlDb.I<AssetRow>(sql, new SQLiteParameter[] { new SQLiteParameter(VZF.I(63517), id) });
            }
        }

        /// <summary>
        /// Follows the same order as QueryAlbumAssets. The branch for versions below 8 formats the
        /// legacy asset query and reads its rows as ResourceRow.
        /// </summary>
        private IList<ResourceRow> QueryAlbumResources(int id)
        {
            EnsurePrimaryKeys();
            if (iosversion.Major >= 8)
            {
                string sql = string.Format(albumResourceSql, primarySuperEntity, secondarySuperEntity);
                return sqlDb.I<ResourceRow>(sql, new SQLiteParameter[] { new SQLiteParameter(VZF.I(63517), id) });
            }
            else
            {
                string sql = string.Format(legacyAlbumAssetSql, primarySuperEntity, secondarySuperEntity);
                return sqlDb.I<ResourceRow>(sql, new SQLiteParameter[] { new SQLiteParameter(VZF.I(63517), id) });
            }
        
        }

        /// <summary>
        /// The choice of query string follows the major version. Both are formatted with the cached
        /// super-entity numbers, so EnsurePrimaryKeys must run first.
        /// </summary>
        private IList<AssetRow> QueryAllAssets()
        {
            EnsurePrimaryKeys();
            if (iosversion.Major >= 8)
            {
                return sqlDb.I<AssetRow>(string.Format(allAssetSql, primarySuperEntity, secondarySuperEntity));
            }
            else
            {
                return sqlDb.I<AssetRow>(string.Format(legacyAllAssetSql, primarySuperEntity, secondarySuperEntity));
            }
            
        }

        /// <summary>
        /// This and the resource queries below call EnsurePrimaryKeys, then run a fixed query and
        /// return null below their threshold. The thresholds are 8 for videos, favorites, subtypes
        /// and bursts, 9 for selfies, 10 for depth effect, places and person, and 11 for animated.
        /// </summary>
        private IList<ResourceRow> QueryVideoResources()
        {
            if (iosversion.Major >= 8)
            {
                EnsurePrimaryKeys();
                return sqlDb.I<ResourceRow>(videoResourceSql);
            }
            else
            {
                return null;
            }
        }

        private IList<ResourceRow> QueryAnimatedResources()
        {
            if (iosversion.Major >= 11)
            {
                EnsurePrimaryKeys();
                return sqlDb.I<ResourceRow>(animatedResourceSql);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// The person's album id is bound as a parameter here. QuerySubtypeResources formats its id
        /// into the SQL text instead.
        /// </summary>
        private IList<ResourceRow> QueryPersonResources(int albumid)
        {
            if (iosversion.Major >= 10)
            {
                EnsurePrimaryKeys();
                return sqlDb.I<ResourceRow>(personResourceSql, new SQLiteParameter[] { new SQLiteParameter(VZF.I(156986), albumid) });
            }
            else
            {
                return null;
            }
        }

        private IList<ResourceRow> QueryDepthEffectResources()
        {
            if (iosversion.Major >= 10)
            {
                EnsurePrimaryKeys();
                return sqlDb.I<ResourceRow>(depthEffectResourceSql);
            }
            else
            {
                return null;

            }
        }

        private IList<ResourceRow> QueryPlacesResources()
        {
            if (iosversion.Major >= 10)
            {
                EnsurePrimaryKeys();
                return sqlDb.I<ResourceRow>(placesResourceSql);
            }
            else
            {
                return null;

            }
        }

        private IList<ResourceRow> QuerySelfieResources()
        {
            if (iosversion.Major >= 9)
            {
                EnsurePrimaryKeys();
                return sqlDb.I<ResourceRow>(selfieResourceSql);
            }
            else
            {
                return null;
            }
        }

        private IList<ResourceRow> QueryFavoriteResources()
        {
            if (iosversion.Major >= 8)
            {
                EnsurePrimaryKeys();
                return sqlDb.I<ResourceRow>(favoriteResourceSql);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The only resource query without a version check, so it runs on every version.
        /// </summary>
        private IList<ResourceRow> QueryImportResources()
        {
            EnsurePrimaryKeys();
            return sqlDb.I<ResourceRow>(importResourceSql);
        }

        private IList<ResourceRow> QuerySubtypeResources(int albumid)
        {
            if (iosversion.Major >= 8)
            {
                EnsurePrimaryKeys();
                // The subtype number is an int, so string.Format writes only its digits into the
                // text. QueryResources passes the values 1, 2, 10, 101 and 102.
                string sql = string.Format(subtypeResourceSql, albumid);
                return sqlDb.I<ResourceRow>(sql);
            }
            else
            {
                return null;
            }
        }

        private IList<ResourceRow> QueryBurstResources()
        {
            if (iosversion.Major >= 8)
            {
                EnsurePrimaryKeys();
                // The burst ids are read first. Each burstsuuid then becomes argument {2} of
                // burstResourceSql, beside the two super-entity numbers, and the rows of all
                // bursts are concatenated in the order the ids came back.
                List<BurstRow> burstss = sqlDb.I<BurstRow>(VZF.I(157005));
                List<ResourceRow> all = new List<ResourceRow>();
                foreach (BurstRow burst in burstss)
                {
                    string sql = string.Format(burstResourceSql, primarySuperEntity, secondarySuperEntity, burst.burstsuuid);
                    all.AddRange(sqlDb.I<ResourceRow>(sql));
                }
                return all;
            }
            return null;

        }

        /// <summary>
        /// Each smart-album category goes to its own query and every other category to the album-id
        /// query. Several branches return null below their version threshold.
        /// </summary>
        private IList<ResourceRow> QueryResources(JRF album)
        {
            switch (album.QU)
            {
                case GCI.DepthEffect:
                    return QueryDepthEffectResources();
                case GCI.People:
                    return QueryPersonResources(album.NHB);
                case GCI.Places:
                    return QueryPlacesResources();
                case GCI.Selfies:
                    return QuerySelfieResources();
                case GCI.Subtype1:
                    return QuerySubtypeResources(1);
                case GCI.Subtype101:
                    return QuerySubtypeResources(101);
                case GCI.Subtype102:
                    return QuerySubtypeResources(102);
                case GCI.Videos:
                    return QueryVideoResources();
                case GCI.Bursts:
                    IList<ResourceRow> array = QueryBurstResources();
                    if (array != null)
                    {
                        if (array.Count > 0)
                        {
                            // The first burst row's uid is written back onto the album as OHB, so
                            // this query also changes the album passed in. An empty or null result
                            // leaves OHB unchanged.
                            album.OHB = UidToString(array[0].uid);
                        }
                    }
                    return array;
                case GCI.Subtype10:
                    return QuerySubtypeResources(10);
                case GCI.Imports:
                    return QueryImportResources();
                case GCI.Subtype2:
                    return QuerySubtypeResources(2);
                case GCI.Favorites:
                    return QueryFavoriteResources();
                case GCI.Animated:
                    return QueryAnimatedResources();
                default:
                    // Ordinary albums are selected by album.NHB, the same id QueryAssets passes
                    // for concrete YVF albums.
                    return QueryAlbumResources(album.NHB);
            }
        }

        /// <summary>
        /// Returns every key row. EnsurePrimaryKeys searches the list by name, so the row order
        /// decides which row wins when a name appears more than once.
        /// </summary>
        private List<PrimaryKeyRow> QueryPrimaryKeys()
        {
            string sql = VZF.I(157247);
            return this.sqlDb.I<PrimaryKeyRow>(sql);
        }

        /// <summary>
        /// Tries three conversions in a fixed order, and the first helper that returns non-null
        /// decides the result. The last branch unboxes the value as a Guid. An object that matches
        /// none of the three becomes string.Empty, so every CopyTo gets a string and never null.
        /// </summary>
        private static String UidToString(Object bytes)
        {
            if (VGG.I(bytes) != null)
            {
                return COK.I(COK.I(NCG.I(bytes)));
            }
            else if (EEG.I(bytes) != null)
            {
                return PFG.I(bytes);
            }
            else if (IIG.I(bytes) != null)
            {
                return COK.I((Guid)bytes);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Every query is composed here from a base select through ZAG.I. Each derived string reads
        /// a field set above it, so moving a line ahead of the one it builds on would compose it
        /// from null or a half-built select.
        /// </summary>
        private void BuildQueries(Version version)
        {
            assetSelectSql = VZF.I(157417);
            if (version.Major >= 7)
            {
                // The additions for major versions 7 and 8 accumulate, so a version 8 select
                // carries both. They must be applied before assetFromSql is derived from
                // assetSelectSql.
                assetSelectSql = ZAG.I(assetSelectSql, VZF.I(158423));
            }
            if (version.Major >= 8)
            {
                assetSelectSql = ZAG.I(assetSelectSql, VZF.I(158484));
            }

            // Most asset and resource queries below build on assetFromSql, so they all share the
            // version-dependent columns.
            assetFromSql = ZAG.I(assetSelectSql, VZF.I(158710));
            filteredAssetSql = ZAG.I(assetFromSql, VZF.I(158932));
            assetByUidSql = ZAG.I(assetFromSql, VZF.I(159140));
            legacyAlbumAssetSql = ZAG.I(assetSelectSql, VZF.I(159233));
            albumJoinSql = ZAG.I(assetSelectSql, VZF.I(159775));
            // albumAssetSql, legacyAlbumAssetSql, allAssetSql, legacyAllAssetSql and
            // burstResourceSql are later passed to string.Format, so any literal brace in their
            // text would have to be doubled.
            albumAssetSql = ZAG.I(albumJoinSql, VZF.I(160059));
            legacyAllAssetSql = ZAG.I(assetFromSql, VZF.I(160427));
            allAssetSql = ZAG.I(assetFromSql, VZF.I(160975));
            deletedAssetSql = ZAG.I(assetFromSql, VZF.I(161567));
            // Only the album resource query uses this separate resource select. The other resource
            // queries are composed from assetFromSql and are still read as ResourceRow.
            string resourceSelectSql = VZF.I(161682);
            resourceFromSql = ZAG.I(resourceSelectSql, VZF.I(161906));
            albumResourceSql = ZAG.I(resourceFromSql, VZF.I(162376));
            selfieResourceSql = ZAG.I(assetFromSql, VZF.I(162449));
            favoriteResourceSql = ZAG.I(assetFromSql, VZF.I(162635));
            subtypeResourceSql = ZAG.I(assetFromSql, VZF.I(162777));
            videoResourceSql = ZAG.I(assetFromSql, VZF.I(162935));
            animatedResourceSql = ZAG.I(assetFromSql, VZF.I(163075));
            burstResourceSql = ZAG.I(assetFromSql, VZF.I(163225));
            importResourceSql = ZAG.I(assetFromSql, VZF.I(163573));
            placesResourceSql = ZAG.I(assetFromSql, VZF.I(164047));
            personResourceSql = ZAG.I(assetFromSql, VZF.I(164239));
            depthEffectResourceSql = ZAG.I(assetFromSql, VZF.I(164463));
        }

        #endregion private methods

        #region private types

        /// <summary>
        /// The row type for sqlDb.I&lt;CameraTypeRow&gt;. Only cameratype is read, and it is
        /// formatted into the per-type album query.
        /// </summary>
        class CameraTypeRow
        {
            public int cameratype;
        }

        /// <summary>
        /// The row type for the person list. pid is bound as the parameter of each single-person
        /// album lookup.
        /// </summary>
        class PersonRow
        {
            public int pid;
        }

        /// <summary>
        /// The row type for the burst list. Each burstsuuid is formatted into burstResourceSql as
        /// argument {2}.
        /// </summary>
        class BurstRow
        {
            public String burstsuuid;
        }

        /// <summary>
        /// A key table row. EnsurePrimaryKeys matches on name and reads super, and nothing in this
        /// class reads id or max.
        /// </summary>
        class PrimaryKeyRow
        {
            public int id;
            public string name;
            public int super;
            public int max;
        }
        /// <summary>
        /// 专辑列表
        /// </summary>
        class AlbumRow
        {
            public int id;
            /// <summary>
            /// Kept as object because the stored uid can take several forms. UidToString turns it
            /// into a string.
            /// </summary>
            public Object uid;
            public AlbumKind kind;
            public KindSubtype subtype;
            public string title;
            /// <summary>
            /// GetAlbums, ConvertAlbums and GetSystemAlbums filter on this count, and each applies
            /// different rules.
            /// </summary>
            public int photocount;
            public int keyphoto;
            public Object keyphotouid;
            /// <summary>
            /// Read only for Kind3999, where it chooses between two default titles.
            /// </summary>
            public int icloudstate;

            /// <summary>
            /// id, uid, title and key photo come from the row first. The kind switch then sets
            /// owner, category and aak, and for several kinds it replaces the id, uid or title, so
            /// the cases overwrite the values set above.
            /// </summary>
            public void CopyTo(YVF.XVF album)
            {
                album.I = id;
                album.aah = PhotoDataBase.UidToString(uid);
                album.AB = title;
                album.Z = PhotoDataBase.UidToString(keyphotouid);
                switch (kind)
                {
                    case AlbumKind.Kind2:
                    case AlbumKind.Kind15:
                    case AlbumKind.Kind1550:
                    case AlbumKind.Kind1551:
                        album.aaj = BYH.User;
                        album.aak = FWF.Z;
                        album.aai = EYH.None;
                        break;
                    case AlbumKind.Kind1603:
                        {
                            album.aaj = BYH.Cloud;
                            album.aak = FWF.Z;
                            album.aai = EYH.None;
                            break;
                        }
                    case AlbumKind.Kind3999:
                        album.aaj = BYH.Cloud;
                        album.aai = EYH.Library;
                        album.aak = FWF.I;
                        // An icloudstate of 0 gives the same title pair as Kind1000. Any other
                        // value changes only the second key.
                        if (icloudstate == 0)
                        {
                            album.AB = BJN.I(VZF.I(147304), VZF.I(147343));
                        }
                        else
                        {
                            album.AB = BJN.I(VZF.I(147304), VZF.I(164716));
                        }
                        break;
                    case AlbumKind.Kind1000:
                        album.aaj = BYH.Cloud;
                        album.aai = EYH.Library;
                        album.aak = FWF.I;
                        album.AB = BJN.I(VZF.I(147304), VZF.I(147343));
                        break;
                    case AlbumKind.Kind1505:
                        album.aaj = BYH.System;
                        album.aai = EYH.Event;
                        album.aak = FWF.I;
                        break;
                    case AlbumKind.Kind1500:
                        album.aaj = BYH.Cloud;
                        album.aai = EYH.Shared;
                        album.aak = FWF.I;
                        album.AB = BJN.I(VZF.I(164737), VZF.I(164768));
                        break;
                    case AlbumKind.Kind1552:
                        album.aaj = BYH.Cloud;
                        // The stream album always gets id 0, whatever the row id was.
                        album.I = 0;
                        album.aai = EYH.Stream;
                        album.aak = FWF.I;
                        album.AB = BJN.I(VZF.I(146764), VZF.I(164799));
                        break;
                    case AlbumKind.RecentlyDeleted:
                        album.aaj = BYH.Cloud;
                        album.I = -6;
                        // RecentlyDeleted and People get a new random uid on each call, so the uid
                        // of these albums differs between two GetAlbums calls and cannot be used
                        // to match them.
                        album.aah = COK.I(Guid.NewGuid());
                        album.aak = FWF.I;
                        album.aai = EYH.Deleted;
                        album.AB = BJN.I(VZF.I(147151), VZF.I(147190));
                        break;
                    case AlbumKind.People:
                        album.aaj = BYH.System;
                        album.I = -12;
                        album.aah = COK.I(Guid.NewGuid());
                        album.aak = FWF.I;
                        album.aai = EYH.Library;
                        album.AB = BJN.I(VZF.I(147223), VZF.I(147244));
                        break;
                    default:
                        album.aaj = BYH.System;
                        album.aak = FWF.Z;
                        album.aai = EYH.None;
                        break;
                }
            }

            /// <summary>
            /// 转化为专辑
            /// </summary>
            /// <param name="album"></param>
            public void CopyTo(JRF.IRF album)
            {
                // Fills a JRF.IRF from the row. Five user-facing kinds are handled directly, and
                // every other kind falls to the subtype switch.
                album.I = id;
                album.ra = PhotoDataBase.UidToString(uid);
                album.AB = title;
                album.BB = PhotoDataBase.UidToString(keyphotouid);
                // rc decides whether ConvertAlbums keeps the album. Every explicit kind and every
                // named subtype sets FWF.Z.
                switch (kind)
                {
                    case AlbumKind.Kind1550:
                        album.re = BYH.User;
                        album.rd = EYH.Stream;
                        album.rb = GCI.SmartAlbum;
                        album.rc = FWF.Z;
                        break;
                    case AlbumKind.Kind15:
                        album.re = BYH.User;
                        album.rd = EYH.Stream;
                        album.rb = GCI.Folder;
                        album.rc = FWF.Z;
                        break;
                    case AlbumKind.Kind1551:
                        album.re = BYH.User;
                        album.rd = EYH.Stream;
                        album.rb = GCI.HiddenAlbum;
                        album.rc = FWF.Z;
                        break;
                    case AlbumKind.Kind2:
                        album.re = BYH.User;
                        album.rd = EYH.Library;
                        album.rb = GCI.Normal;
                        album.rc = FWF.Z;
                        break;
                    case AlbumKind.Kind1603:
                        album.re = BYH.Cloud;
                        album.ra = VZF.I(164824);
                        album.rb = GCI.Stream;
                        album.rc = FWF.Z;
                        album.rd = EYH.Library;
                        album.AB = BJN.I(VZF.I(164897), VZF.I(164926));
                        break;
                    default:
                        {
                            // Each named subtype gives a smart album with a fixed negative id, a
                            // fixed uid string and a fixed title, replacing the values copied from
                            // the row. People is the exception and keeps the row's id and uid.
                            switch (subtype)
                            {
                                case KindSubtype.DepthEffect:
                                    album.re = BYH.Smart;
                                    album.I = -14;
                                    album.ra = VZF.I(164947);
                                    album.rb = GCI.DepthEffect;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(165020), VZF.I(165051));
                                    break;
                                case KindSubtype.People:
                                    album.re = BYH.Smart;
                                    album.rb = GCI.People;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    // A People row with an empty title keeps the empty AB it
                                    // already had, and ConvertAlbums later gives it a numbered
                                    // name.
                                    if (!string.IsNullOrEmpty(title))
                                    {
                                        album.AB = title;
                                    }
                                    break;

                                case KindSubtype.Places:
                                    album.re = BYH.Smart;
                                    album.I = -11;
                                    album.ra = VZF.I(165074);
                                    album.rb = GCI.Places;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(165147), VZF.I(165168));
                                    break;
                                case KindSubtype.Favorites:
                                    album.re = BYH.Smart;
                                    album.I = -10;
                                    album.ra = VZF.I(165181);
                                    album.rb = GCI.Favorites;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(165254), VZF.I(165281));
                                    break;
                                case KindSubtype.Selfies:
                                    album.re = BYH.Smart;
                                    album.I = -5;
                                    album.ra = VZF.I(165300);
                                    album.rb = GCI.Selfies;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(165373), VZF.I(165396));
                                    break;
                                case KindSubtype.Subtype1:
                                    album.re = BYH.Smart;
                                    album.I = -1;
                                    album.ra = VZF.I(165411);
                                    album.rb = GCI.Subtype1;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(165484), VZF.I(165511));
                                    break;
                                case KindSubtype.Videos:
                                    album.re = BYH.Smart;
                                    album.I = -7;
                                    album.ra = VZF.I(165530);
                                    album.rb = GCI.Videos;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(165603), VZF.I(165624));
                                    break;
                                case KindSubtype.Subtype101:
                                    album.re = BYH.Smart;
                                    album.I = -3;
                                    album.ra = VZF.I(165637);
                                    album.rb = GCI.Subtype101;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(165710), VZF.I(165729));
                                    break;
                                case KindSubtype.Subtype102:
                                    album.re = BYH.Smart;
                                    album.I = -4;
                                    album.ra = VZF.I(165742);
                                    album.rb = GCI.Subtype102;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(165815), VZF.I(165842));
                                    break;
                                case KindSubtype.Bursts:
                                    album.re = BYH.Smart;
                                    album.I = -8;
                                    album.ra = VZF.I(165863);
                                    album.rb = GCI.Bursts;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(165936), VZF.I(165957));
                                    break;
                                case KindSubtype.Imports:
                                    album.re = BYH.Smart;
                                    album.I = -9;
                                    album.ra = VZF.I(166095);
                                    album.rb = GCI.Imports;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(166168), VZF.I(166195));
                                    break;
                                case KindSubtype.Subtype2:
                                    album.re = BYH.Smart;
                                    album.I = -11;
                                    album.ra = VZF.I(166214);
                                    album.rb = GCI.Subtype2;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(166287), VZF.I(166316));
                                    break;
                                case KindSubtype.Animated:
                                    album.re = BYH.Smart;
                                    album.I = -15;
                                    album.ra = VZF.I(166337);
                                    album.rb = GCI.Animated;
                                    album.rc = FWF.Z;
                                    album.rd = EYH.Library;
                                    album.AB = BJN.I(VZF.I(166410), VZF.I(166435));
                                    break;
                                case KindSubtype.Subtype10:
                                    {
                                        album.re = BYH.Smart;
                                        album.I = -2;
                                        album.ra = VZF.I(165970);
                                        album.rb = GCI.Subtype10;
                                        album.rc = FWF.Z;
                                        album.rd = EYH.Library;
                                        album.AB = BJN.I(VZF.I(166043), VZF.I(166072));
                                    }
                                    break;
                                default:
                                    // Unrecognised subtypes get a random uid and rc = FWF.I, so
                                    // ConvertAlbums leaves them out.
                                    album.ra = COK.I(System.Guid.NewGuid());
                                    album.rc = FWF.I;
                                    album.rd = EYH.None;
                                    album.rb = GCI.Normal;
                                    break;
                            }
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// 资源列表
        /// </summary>
        class ResourceRow
        {
            public int id;
            public Object uid;
            public int order;
            public AssetType assetype;

            /// <summary>
            /// Each call gives the media item a new random id. The order is copied, and the type
            /// picks the category.
            /// </summary>
            public void CopyTo(MRF.LRF mediaitem)
            {
                mediaitem.I = COK.I(Guid.NewGuid());
                mediaitem.rj = order;
                mediaitem.Z = PhotoDataBase.UidToString(uid);
                switch (assetype)
                {
                    case AssetType.System:
                        mediaitem.rk = EYH.Stream;
                        break;
                    case AssetType.Type0:
                    case AssetType.Type3:
                    case AssetType.Type5:
                        mediaitem.rk = EYH.Library;
                        break;
                    case AssetType.Type2:
                        mediaitem.rk = EYH.Shared;
                        break;
                    case AssetType.Type4:
                        mediaitem.rk = EYH.Event;
                        break;
                    case AssetType.Type6:
                        mediaitem.rk = EYH.Effect;
                        break;
                    // Any number not in AssetType, as well as System, becomes EYH.Stream.
                    default:
                        mediaitem.rk = EYH.Stream;
                        break;
                }
            
            }
        }
        /// <summary>
        /// 用户资源库信息
        /// </summary>
        class AssetRow
        {
            public int id;
            public Object uid;
            public string title;
            public string filename;
            public string directory;
            public Int64 filesize;
            public AssetKind kind;
            /// <summary>
            /// The three time values are copied unchanged as doubles. The constructor's UnixEpoch
            /// setting concerns DateTime conversion, not these fields.
            /// </summary>
            public double addeddbTime;
            public double datecreated;
            public double datemodified;
            public AssetType assetype;
            public int thumbnailIndex;
            /// <summary>
            /// Carries a location only when FAG.I gives 16. CopyTo then reads two 8-byte doubles
            /// from it.
            /// </summary>
            public Byte[] locationdata;
            public int width;
            public int height;
            public int complete;
            public double duration;
            public string originalfilename;
            public int isadjustments;
            public KindSubtype kindsubtype;
            /// <summary>
            /// Read only as zero or non-zero, where non-zero adds the Favorite flag.
            /// </summary>
            public int ZFAVORITE;


            /// <summary>
            /// Copies identity, names, path, size, times, size in pixels and duration. It then
            /// works out the landed state, location, media type and flag bits from the raw columns.
            /// The flags are added with |=, so a flag already present on the target is kept.
            /// </summary>
            public void CopyTo(BWF.AWF asset)
            {
                asset.I = id;
                asset.aaq = PhotoDataBase.UidToString(uid);
                asset.AB = title;
                asset.BB = filename;
                asset.CB = originalfilename;
                // asset.Z is filled from the filename only when it is still empty, so a value
                // already on the target is not overwritten.
                if (string.IsNullOrEmpty(asset.Z))
                {
                    asset.Z = RPK.Z(filename);
                }
                asset.aar = RPK.AB(directory, filename);
                if (!string.IsNullOrEmpty(filename))
                {
                    asset.DB = RPK.CB(filename);
                }
                // LandedExtract is the starting value. A non-System asset becomes NotLanded unless
                // its combined path starts with a fixed prefix, while System assets always stay
                // LandedExtract.
                asset.abb = PXH.LandedExtract;
                if (assetype != AssetType.System)
                {
                    if (!asset.aar.StartsWith(VZF.I(166452)))
                    {
                        asset.abb = PXH.NotLanded;
                    }
                }

                asset.aat = addeddbTime;
                asset.aau = datecreated;
                asset.aav = datemodified;
                asset.aas = filesize;
                asset.abd = thumbnailIndex;
                asset.aay = duration;
                asset.aaz = new Size(width, height);
                // For a 16-byte value, bytes 0 to 7 become aax and bytes 8 to 15 become aaw.
                // BitConverter reads them in the machine's byte order.
                if (locationdata != null && FAG.I(locationdata) == 16)
                {
                    asset.aax = BitConverter.ToDouble(locationdata, 0);
                    asset.aaw = BitConverter.ToDouble(locationdata, 8);
                }
                else
                {
                    // Positive infinity in both coordinates marks an asset with no usable
                    // location, rather than 0, which is itself a valid coordinate.
                    asset.aax = double.PositiveInfinity;
                    asset.aaw = double.PositiveInfinity;
                }

                switch (kind)
                {
                    case AssetKind.Kind2:
                        {
                            asset.abc = MediaType.Audio;
                            break;
                        }
                    case AssetKind.Kind1:
                        {
                            // A Kind1 asset counts as video only when DB matches the fixed string,
                            // ignoring case and with ordinal comparison. Otherwise it is an image.
                            if (string.Equals(asset.DB, VZF.I(29665), StringComparison.OrdinalIgnoreCase))
                            {
                                asset.abc = MediaType.Video;
                            }
                            else
                            {
                                asset.abc = MediaType.Image;
                            }
                            break;
                        }
                    case AssetKind.Kind0:
                        {
                            asset.abc = MediaType.Video;
                            break;
                        }
                    // For kinds not listed here, abc keeps whatever value the target already had.
                    default:
                        break;
                }

                if (isadjustments != 0)
                {
                    asset.abf |= PDI.Adjusted;
                }
                // A Subtype2 asset is flagged as a burst, and GB and HB are built from the path
                // and the filename with the same fixed second argument.
                if (kindsubtype == KindSubtype.Subtype2)
                {
                    asset.abf |= PDI.Burst;
                    asset.GB = RPK.I(asset.aar, VZF.I(166461));
                    asset.HB = RPK.I(asset.BB, VZF.I(166461));
                }
                // ZQI.I decides from the filename alone whether CustomTimeStamp is set.
                if (ZQI.I(filename))
                {
                    asset.abf |= PDI.CustomTimeStamp;
                }
                if (ZFAVORITE != 0)
                { 
                    asset.abf |= PDI.Favorite;
                }
            }

            /// <summary>
            /// Mirrors ResourceRow.CopyTo, but leaves rj unset. Type0 and Type3 map to Library,
            /// while System and any value not listed here, Type5 included, map to Stream.
            /// </summary>
            public void CopyTo(MRF.LRF mediaitem)
            {
                // A new random id is given on every call, so two conversions of the same row never
                // share an id.
                mediaitem.I = COK.I(Guid.NewGuid());
                mediaitem.Z = PhotoDataBase.UidToString(uid);
                switch (assetype)
                {
                    case AssetType.System:
                        mediaitem.rk = EYH.Stream;
                        break;
                    case AssetType.Type0:
                    case AssetType.Type3:
                        mediaitem.rk = EYH.Library;
                        break;
                    case AssetType.Type2:
                        mediaitem.rk = EYH.Shared;
                        break;
                    case AssetType.Type4:
                        mediaitem.rk = EYH.Event;
                        break;
                    case AssetType.Type6:
                        mediaitem.rk = EYH.Effect;
                        break;
                    default:
                        mediaitem.rk = EYH.Stream;
                        break;
                }
          
            }
        }
        #endregion private types
    }
}

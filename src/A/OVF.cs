/*
 * Loads a device's media library into track, artist, album and genre lists, and writes local
 * changes back to the device. A load runs as a queued task. It first records the tracks that carry
 * the QN or UN status bits and then clears every list. It rebuilds the lists from the importer's
 * records and re-adds the recorded tracks whose FAB is not NN. A merge (XB) chains a fresh load
 * with SaveChanges, which queues the changed entries and accepts them only when the device reports
 * MQ. YB chooses among an immediately completed TTK, a load and a merge.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Protocols;

namespace A
{
    /// <summary>
    /// The inherited rn field carries the load state used across this class: BL while a load runs,
    /// AR after success and WR after failure. YB and LoadMedia's return value both read it.
    /// </summary>
    class OVF : SRF, FDI, NBI, DBI, EHK, CHK, VGK, BHK, SXH, RXH, VXH
    {
        /// <summary>
        /// Built in the constructor because PVF needs this device as its owner for the tracks it
        /// creates.
        /// </summary>
        PVF tracks;
        HXF additions;
        RVF artists = new RVF();
        RVF albums = new RVF();
        RVF genres = new RVF();

        /// <summary>
        /// These seven strings are returned as they are by the GC property.
        /// </summary>
        internal static readonly string[] I = new string[] { VZF.I(33431),
            VZF.I(35037), VZF.I(35072), VZF.I(35065), VZF.I(35044), VZF.I(35051), VZF.I(35058) };
        /// <summary>
        /// Starts as SQ. LoadMedia sets or clears the IQ bit on each run, and CB returns the
        /// current value.
        /// </summary>
        private AHK capabilities = AHK.SQ;
        public OVF(NYF connection) : base(connection)
        {
            tracks = new PVF(this);
            additions = new HXF(this, MediaType.AK, MediaCategoryType.LK);
        }

        /// <summary>
        /// Queues the load task before calling IB and sets the state to BL, then returns the
        /// operation without waiting for the load to finish.
        /// </summary>
        public AGK Z(SyncCompletedHandler handler, object state)
        {
            ITK operation = CreateLoadOperation(handler, state);
            this.rn = ZGK.BL;
            bool started = operation.IB();
            return operation;
        }
        ITK CreateLoadOperation(SyncCompletedHandler handler, object state)
        {
            // Wraps LoadMedia in a task and queues it on rl.ajv. Both Z and the merge path in XB
            // build their load step here.
            ITK operation = new ITK(new USK(LoadMedia), null, handler, state);
            bool queued = this.rl.ajv.I(operation);

            return operation;
        }
        /// <summary>
        /// For an instance method, Synchronized locks on the instance, so two loads on the same
        /// device never interleave their clearing and rebuilding of the lists.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        bool LoadMedia(ITK task, object state)
        {
            // The IQ capability bit is switched on or off on every load to match the connection.
            if (this.rl.VC.I.EB)
            {
                capabilities |= AHK.IQ;
            }
            else
            {
                capabilities &= ~AHK.IQ;
            }

            this.rn = ZGK.BL;
            task.VF = 6;
            bool prepared = task.VE(rm.Z(null, WZF.I));
            // The rebuild below runs only when task.UE returns true for this loader. Otherwise the
            // state becomes WR and the lists are left as they were.
            BQF loader = new BQF(this, null, WZF.I);
            bool loaded = task.UE(loader);
            if (loaded)
            {
                task.ZF();
                VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(146348)));

                // Taken before the lists are cleared, so these track objects survive the rebuild.
                // Both maps are keyed by TB. A track with both bits goes into both maps. Two
                // tracks sharing a TB would make Dictionary.Add throw.
                var flaggedTracks = new Dictionary<long, QVF>();
                var pendingTracks = new Dictionary<long, QVF>();
                for (int index = tracks.Count - 1; index >= 0; index--)
                {
                    QVF track = WHG.I(tracks[index]);
                    if ((track.OB & MediaStatus.QN) == MediaStatus.QN)
                    {
                        flaggedTracks.Add(track.TB, track);
                    }
                    if ((track.OB & MediaStatus.UN) == MediaStatus.UN)
                    {
                        pendingTracks.Add(track.TB, track);
                    }
                }
                // The lists start empty for the rebuild. Only the tracks held in the two maps
                // carry over.
                tracks.ListClear();
                albums.ListClear();
                artists.ListClear();
                genres.ListClear();

                task.ZF();
                // NHB and the resource acquisition on the next line are paired with VC.Z and OHB
                // in the finally block, so they are released even when the import throws.
                NHB();
                this.rl.VC.I(AMDeviceResKey.Media);
                try
                {
                    using (XPF importer = loader.VF)
                    {
                        // When importer.I is false, no records are read and the lists stay empty,
                        // yet the state still becomes AR below.
                        if (importer.I)
                        {
                            Dictionary<long, string> artistIds = new Dictionary<long, string>();
                            Dictionary<long, string> albumIds = new Dictionary<long, string>();
                            Dictionary<long, string> genreIds = new Dictionary<long, string>();

                            MediaCategoryType category = MediaCategoryType.LK;
                            ICollection<APF.MediaRecord> records = importer.AB(category);
                            this.ro = importer.GB();
                            task.ZF();
                            foreach (APF.MediaRecord record in records)
                            {
                                // A record is taken if either its MediaType or its Category is AK.
                                // It is skipped when its Id is in either saved map, so the
                                // preserved object is used instead of a fresh QVF.
                                if (record.MediaType == MediaType.AK || record.Category == MediaCategoryType.AK)
                                {
                                    if (!pendingTracks.ContainsKey(record.Id))
                                    {
                                        if (!flaggedTracks.ContainsKey(record.Id))
                                        {
                                            QVF track = new QVF(this, record);

                                            tracks.ListAdd(track);
                                            track.AU();
                                            // Only albums carry the record's FeedURL. Artists and
                                            // genres get an empty feed.
                                            AddEntry(record.ArtistId, record.Artist, string.Empty, artistIds, artists, UVF.Z);
                                            AddEntry(record.AlbumId, record.Album, record.FeedURL, albumIds, albums, UVF.I);
                                            AddEntry(record.GenreId, record.Genre, string.Empty, genreIds, genres, UVF.AB);
                                        }
                                    }
                                }
                            }

                            task.ZF();

                            // A saved flagged track returns to the list unless its FAB is NN.
                            foreach (KeyValuePair<long, QVF> entry in flaggedTracks)
                            {
                                if (entry.Value.FAB != IWH.NN)
                                {
                                    tracks.ListAdd(entry.Value);
                                }
                            }
                            foreach (KeyValuePair<long, QVF> entry in pendingTracks)
                            {
                                // The flaggedTracks check keeps a track with both bits from being
                                // added twice. For example, id 7 with QN and UN is added once, by
                                // the loop above.
                                if (entry.Value.FAB != IWH.NN && !flaggedTracks.ContainsKey(entry.Key))
                                {
                                    tracks.ListAdd(entry.Value);
                                }
                            }
                            // The result of reloading the additions is not checked, so a failure
                            // here still leaves the state at AR.
                            task.UE(additions.NHB(YGK.ZQ));
                            task.ZF();
                        }
                    }

                    this.rn = ZGK.AR;

                    int trackCount = ((FTB)tracks).NHB();
                }
                catch (Exception)
                {
                    this.rn = ZGK.WR;
                    VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(146395)));

                    throw;
                }
                finally
                {
                    rl.VC.Z(AMDeviceResKey.Media);
                    OHB();
                    // The track-count message is formatted only when VPK.I(UPK.PQ) returns true.
                    if (VPK.I(UPK.PQ))
                    {
                        VPK.I(string.Format(VZF.I(146442), rl.SC.DisplayName, tracks.Count), UPK.PQ);
                    }
                    VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(146505)));
                }
            }
            else
            {
                this.rn = ZGK.WR;
                VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(146395)));
            }

            // True only when the state reached AR. Both failure paths set WR.
            return this.rn == ZGK.AR;
        }

        /// <summary>
        /// Adds a category entry once per id within one load. The caller's dictionary is used as a
        /// set, with null values. For example, two records with ArtistId 5 produce one entry titled
        /// from the first record. Two different ids with the same title produce two entries. Null
        /// or empty titles are never added, and their ids are not recorded.
        /// </summary>
        void AddEntry(long id, string title, string feedUrl, Dictionary<long, string> seenIds, RVF list, UVF kind)
        {
            if (!string.IsNullOrEmpty(title))
            {
                if (!seenIds.ContainsKey(id))
                {
                        seenIds.Add(id, null);
                        AQF origin = AQF.I;
                        TVF entry = new TVF(id, title, kind, origin, feedUrl);
                        list.Add(entry);
                        entry.AU();
                }
            }
        }

        /// <summary>
        /// Both AB overloads pass through to AF. This one supplies no per-item handler.
        /// </summary>
        public AGK AB(SyncCompletedHandler handler, object state)
        {
            return AB(handler, null, state);
        }
        public AGK AB(SyncCompletedHandler handler, SyncItemCompletedHandler itemHandler, object state)
        {

            AGK operation = AF(handler, itemHandler, state);
            return operation;
        }
        public AGK AF(SyncCompletedHandler handler, SyncItemCompletedHandler itemHandler, object state)
        {
            // TE is called before any item is queued, and VE closes the batch with the overall
            // handler. Tracks get the caller's item handler. Additions, which are filtered by RN,
            // get none.
            bool begun = TE();
            foreach (QVF track in tracks.GetChanges())
            {
                rm.I(track.AF(itemHandler, state));
            }
            foreach (JXF media in additions.GetChanges(IWH.RN))
            {
                rm.I(media.AF(null, WZF.I));
            }
            return VE(handler, state);
        }
        public AGK XB(SyncCompletedHandler handler, object state)
        {
            // Runs the steps in sequence: a fresh load first, then SaveChanges, so the queued
            // changes come from the just-rebuilt lists.
            RUK operation = new RUK(handler, state);

            operation.VF(this.CreateLoadOperation(null, WZF.I));
            operation.VF(new ITK(new USK(SaveChanges), WZF.I));
            bool started = operation.IB();
            return operation;

        }

        /// <summary>
        /// Runs after the reload. The tracks, additions, albums and artists are each given GF
        /// before their changes are queued. Changes are queued in this order: albums, artists,
        /// tracks, additions. Genres are not written back.
        /// </summary>
        bool SaveChanges(ITK task, object state)
        {
            foreach (QVF track in this.tracks)
            {
                track.GF();
            }
            foreach (JXF media in additions)
            {
                media.GF();
                foreach (MXF item in media.HBB)
                {
                    item.GF();
                }
            }
            foreach (TVF album in this.albums)
            {
                album.GF();
            }
            foreach (TVF artist in this.artists)
            {
                artist.GF();
            }
            // TE is called only after every item has had GF, so the change sets read below already
            // reflect those calls.
            bool begun = TE();
            foreach (TVF album in albums.GetChanges())
            {
                rm.I(album.AF(null, WZF.I));

            }

            foreach (TVF artist in artists.GetChanges())
            {
                rm.I(artist.AF(null, WZF.I));

            }

            foreach (QVF track in tracks.GetChanges())
            {
                rm.I(track.AF(null, WZF.I));
            }
            foreach (JXF media in additions.GetChanges())
            {
                rm.I(media.AF(null, WZF.I));
            }
            // Hands the closed batch to the task with OnSyncCompleted as its completion handler.
            // The task's result is returned as this step's result.
            return task.VE(VE(new SyncCompletedHandler(OnSyncCompleted), WZF.I));
        }

        /// <summary>
        /// On result MQ, the changes of the tracks, additions and the artist, album and genre lists
        /// are accepted. Any other result leaves the changes pending and sets the state to WR.
        /// </summary>
        void OnSyncCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.MQ)
            {
                tracks.AcceptChanges();
                additions.AcceptChanges();
                artists.AcceptChanges();
                albums.AcceptChanges();
                genres.AcceptChanges();
                this.rn = ZGK.AR;
            }
            else
            {
                this.rn = ZGK.WR;
            }
            // NHB runs on both outcomes, for tracks and additions alike.
            int trackCount = ((FTB)tracks).NHB();
            ((FTB)additions).NHB();
        }

        /// <summary>
        /// Replace returns a completed TTK without touching the device. ModifiedOnly reloads unless
        /// the last load or sync left the state at AR. Merge reloads and then saves. Any other
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        public AGK YB(OBI mode, SyncCompletedHandler handler, object state)
        {
            switch (mode)
            {
                case OBI.Replace:
                    return new TTK(true, handler, state);
                case OBI.ModifiedOnly:
                    if (this.rn == ZGK.AR)
                    {
                        return new TTK(true, handler, state);
                    }
                    return this.Z(handler, state);
                case OBI.Merge:
                    return XB(handler, state);
                default:
                    throw new ArgumentOutOfRangeException(VZF.I(4948));
            }

        }

        public AGK ZB(OBI mode, SyncCompletedHandler handler, object state)
        {

            return null;
        }


        /// <summary>
        /// A linear search of the current tracks by id. It returns null when no track has that id.
        /// </summary>
        public override APF TDB(long id)
        {
            return tracks.OD(id);
        }

        public int SyncVersion
        {
            get {
                return ((FTB)this.tracks).SyncVersion;
            }
        }

        public AHK CB
        {
            get
            {
                return capabilities;
            }
        }

        public string[] GC
        {
            get
            {
                return I;
            }
        }

        /// <summary>
        /// Computed again on every read rather than stored.
        /// </summary>
        public AXH HC
        {
            get
            {
                return RQI.AB(TUD.PQ);
            }
        }

        public PVF JN
        {
            get {
                return tracks;
            }
        }

        /// <summary>
        /// Every explicit interface property here returns the same instance as its public
        /// counterpart.
        /// </summary>
        HDI FDI.JN
        {
            get
            {
                return tracks;
            }
        }

        public RVF TK
        {
            get { return artists; }
        }

        JDI RXH.TK
        {
            get
            {
                return artists;
            }
        }
        public RVF UK
        {
            get
            {
                return albums;
            }
        }

        JDI RXH.UK
        {
            get
            {
                return albums;
            }
        }
        public RVF VK
        {
            get
            {
                return genres;
            }
        }
        JDI RXH.VK
        {
            get
            {
                return genres;
            }
        }
        public HXF SK
        {
            get {
                return additions;
            }
        }

        public override HXF VDB
        {
            get { return additions; }
        }

        KCI SXH.SK
        {
            get
            {
                return additions;
            }
        }

        public override int XE
        {
            get { return 20; }
        }
    }

    /// <summary>
    /// A track list tied to one device, with lookups by id and by path and a way to create and
    /// append tracks.
    /// </summary>
    class PVF : DataItemList<QVF, IDI>, HDI, HWH
    {
        OVF owner;
        public PVF(OVF device)
        {
            owner = device;
        }

        /// <summary>
        /// Unboxes the id to long, so a boxed value of another type, such as an int, throws
        /// InvalidCastException.
        /// </summary>
        IDI HDI.OD(object id)
        {
            return OD((long)id);
        }

        /// <summary>
        /// Returns the first track whose TB matches, or null.
        /// </summary>
        public QVF OD(long id)
        {
            foreach (IDI item in this)
            {
                QVF track = WHG.I(item);
                if (track.TB == id)
                {
                    return track;
                }
            }
            return null;
        }

        public IDI OD(string path)
        {
            foreach (QVF track in this)
            {
                // string.Compare with two arguments is case-sensitive and culture-sensitive. The
                // first track whose LB equals the path is returned, or null if none does.
                if (string.Compare(track.LB, path) == 0)
                {
                    return track;
                }
            }
            return null;
        }

        public IDI I(string title)
        {
            return I(title, MediaCategoryType.AK);
        }
        /// <summary>
        /// The new track is owned by this list's device and appended at once.
        /// </summary>
        public IDI I(string title, MediaCategoryType category)
        {
            QVF track = new QVF(owner, title, category);

            Add(track);
            return track;
        }

        public OVF IGB
        {
            get
            {
                return owner;
            }
        }

        /// <summary>
        /// The HDI members here forward directly to the base list.
        /// </summary>
        bool HDI.QN(IDI item)
        {
            return base.Contains(item);
        }

        void HDI.Clear()
        {
            base.Clear();
        }

        bool HDI.RN(IDI item)
        {
            return base.Remove(item);
        }

        void HDI.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IDI HDI.this[int index]
        {
            get { return base[index]; }
        }
    }

    class QVF : APF, IDI, MXH, LXH, JXH, IXH, GXH, FXH, HXH, FWH, GHK, KXH, OXH, VBI
    {
        /// <summary>
        /// Both constructors pass directly to APF, with this device as the owner.
        /// </summary>
        public QVF(OVF device, string title, MediaCategoryType category) : base(device, title, category) { }
        public QVF(OVF device, APF.MediaRecord record) : base(device, record) { }

        public OVF IGB
        {
            get
            {
                return XHG.I(base.IGB);
            }
        }
    }
    class RVF : DataItemList<TVF, KDI>, JDI
    {
        List<TVF> entries;
        public RVF()
        {
            entries = new List<TVF>();
        }

        KDI JDI.OD(string title)
        {
            return OD(title);
        }
        /// <summary>
        /// Returns the first entry whose Title matches according to ZZF.I, or null if none does.
        /// </summary>
        public TVF OD(string title)
        {
            foreach (TVF entry in this)
            {
                if (ZZF.I(entry.Title, title))
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses ListClear, the same call LoadMedia makes when it rebuilds.
        /// </summary>
        void JDI.Clear()
        {
            base.ListClear();
        }

        void JDI.RN(KDI entry)
        {
            // Casts to TVF, so passing any other KDI implementation throws InvalidCastException.
            base.ListRemove((TVF)entry);
        }

        void JDI.RemoveAt(int index)
        {
            base.ListRemoveAt(index);
        }

        bool JDI.QN(KDI entry)
        {
            return base.Contains(entry);
        }

        KDI JDI.this[int index]
        {
            get { return base[index]; }
        }
    }
    /// <summary>
    /// An artist, album or genre entry. Its stored fields live in BT, an SVF.
    /// </summary>
    class TVF : GTB<TVF.SVF>, KDI, FXH, UBI
    {
        int counter;

        /// <summary>
        /// Defaults the origin to AQF.I and the feed URL to empty, the same values AddEntry passes
        /// for artists and genres.
        /// </summary>
        public TVF(long id, string title, UVF kind) : this(id, title, kind, AQF.I, string.Empty) { }
        public TVF(long id, string title, UVF kind, AQF origin, string feedUrl)
        {
            BT.Id = id;
            BT.Title = title;
            BT.Kind = kind;
            BT.Origin = origin;
            BT.FeedUrl = feedUrl;
        }
        public ITK AF(SyncItemCompletedHandler itemHandler, object state)
        {
            object id = TB;
            // The save operation is keyed by this entry's id and reports to the caller's item
            // handler.
            RXF operation = new RXF(id, this, null, new SyncCompletedHandler(OnSaved), state, itemHandler);
            UVF kind = this.BL;
            // VF is set only for the kinds UVF.I, UVF.Z and UVF.AB. For any other kind, VF is left
            // unset.
            switch (kind)
            {
                case UVF.I:
                    operation.VF = VZF.I(36756);
                    break;
                case UVF.Z:
                    operation.VF = VZF.I(36767);
                    break;
                case UVF.AB:
                    operation.VF = VZF.I(36780);
                    break;
            }
            return operation;

        }
        void OnSaved(object sender, SyncCompletedEventArgs e)
        {

        }

        public long TB
        {
            get { return BT.Id; }
        }
        public string Title
        {
            get { return BT.Title; }
        }

        public string FeedUrl
        {
            get
            {
                return BT.FeedUrl;
            }
            set
            {
                BT.FeedUrl = value;
            }
        }
        public UVF BL
        {
            get { return BT.Kind; }
        }
        public AQF VI
        {
            get { return BT.Origin; }
        }

        /// <summary>
        /// Held in a field of this object rather than in BT, unlike the other properties.
        /// </summary>
        public int Counter
        {
            get
            {
                return counter;
            }
            set
            {
                counter = value;
            }
        }

        /// <summary>
        /// The values set by the constructor and read by the TVF properties above.
        /// </summary>
        public class SVF : HTB
        {
            public long Id;
            public string Title;
            public string FeedUrl;
            public UVF Kind;
            public AQF Origin;
        }
    }
}

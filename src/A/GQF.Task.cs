using System.Collections.Generic;

namespace A
{
    internal class GQF : ITK
    {
        private VVF owner;

        private EWF library;

        public GQF(VVF owner, EWF library)
        {
            this.owner = owner;
            this.library = library;
        }

        protected override bool I(object state)
        {
            base.VF = 3;
            NYF device = this.owner.PS;
            WVF albums = this.owner.MW;
            VPK.I(ZAG.I(device.SC.DisplayName, VZF.I(30211)), UPK.Performance);
            // The outer key is the album's NHB and the inner key the item's NHB. Albums with
            // nothing to keep get no entry.
            Dictionary<string, Dictionary<string, BWF>> preserved = new Dictionary<string, Dictionary<string, BWF>>();
            IEnumerable<QDI> entries = albums;
            foreach (QDI entry in entries)
            {
                YVF album = (YVF)entry;
                Dictionary<string, BWF> kept = new Dictionary<string, BWF>();
                // Walks the items from the end. kept.Add throws ArgumentException if two kept
                // items in one album share an NHB.
                for (int i = album.HBB.Count - 1; i >= 0; i--)
                {
                    BWF item = (BWF)album.HBB[i];
                    // An item is kept when it has IsPlaylistOnly or IsImported. For example,
                    // IsImported alone keeps it, while an item with neither flag is skipped.
                    if ((item.OB & MediaItemFlags.IsPlaylistOnly) != MediaItemFlags.IsPlaylistOnly)
                    {
                        if ((item.OB & MediaItemFlags.IsImported) != MediaItemFlags.IsImported)
                        {
                            continue;
                        }
                    }
                    kept.Add(item.NHB, item);
                }
                if (kept.Count > 0)
                {
                    preserved.Add(album.NHB, kept);
                }
            }
            // The list is cleared before the try block. If Reload throws, apm still runs, but the
            // list holds only what was added before the failure.
            albums.ListClear();
            base.ZF();
            this.owner.apl();
            try
            {
                // The lock object comes from connection.I with the AppSandboxedConnection key.
                // Both Reload and the NHB.Z call run while it is held.
                object syncRoot = device.VC.I(ZALRELIN.Device.IOS.Protocols.AMDeviceResKey.MobileDevice_AppSandboxedConnection);
                System.Threading.Monitor.Enter(syncRoot);
                try
                {
                    this.Reload(albums, this.library, preserved);
                    base.ZF();
                    bool loaded = base.UE(this.owner.NHB.Z(false));
                    base.ZF();
                }
                finally
                {
                    System.Threading.Monitor.Exit(syncRoot);
                }
                // SyncState becomes Completed only when Reload and the NHB.Z step return without
                // throwing.
                this.owner.SyncState = ZGK.Completed;
                int count = ((FTB)albums).NHB();
                return true;
            }
            finally
            {
                this.owner.apm();
                if (VPK.I(UPK.Iteration))
                {
                    VPK.I(string.Format(VZF.I(30258), device.SC.DisplayName, this.owner.VN), UPK.Iteration);
                }
                VPK.I(ZAG.I(device.SC.DisplayName, VZF.I(30321)), UPK.Performance);
            }
        }

        /// <summary>
        /// Does nothing when library.I is false. Only records whose aak is Audio become albums, and
        /// the items of other records are never read.
        /// </summary>
        private void Reload(WVF albums, EWF library, Dictionary<string, Dictionary<string, BWF>> preserved)
        {
            if (library.I)
            {
                IList<YVF.XVF> list = library.AB();
                Dictionary<string, YVF> albumsById = new Dictionary<string, YVF>();
                Dictionary<string, BWF> kept;
                YVF album;
                using (IEnumerator<YVF.XVF> enumerator = list.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        YVF.XVF record = enumerator.Current;
                        if (record.aak == ZALRELIN.Device.MediaType.Audio)
                        {
                            this.owner.NHB(record.I);
                            // kept is reassigned for every audio record. TryGetValue sets it to
                            // null when the record's aah is not in preserved.
                            preserved.TryGetValue(record.aah, out kept);
                            album = new YVF(this.owner, record);
                            albums.ListAdd(album);
                            // albumsById.Add throws on a duplicate TB, which aborts the whole
                            // reload.
                            albumsById.Add(album.TB, album);
                            using (IEnumerator<BWF.AWF> enumerator2 = library.CB(album).GetEnumerator())
                            {
                                while (enumerator2.MoveNext())
                                {
                                    BWF.AWF itemRecord = enumerator2.Current;
                                    BWF existing = null;
                                    // A library item is skipped only when kept holds the same aaq
                                    // and that kept item is flagged IsImported. A match without
                                    // IsImported, such as a playlist-only item, is removed from
                                    // kept and replaced by a freshly built item.
                                    if (null == kept || !kept.TryGetValue(itemRecord.aaq, out existing) || (existing.OB & MediaItemFlags.IsImported) != MediaItemFlags.IsImported)
                                    {
                                        if (null != existing)
                                        {
                                            kept.Remove(itemRecord.aaq);
                                        }
                                        this.owner.OHB(itemRecord.I);
                                        BWF item;
                                        // Music becomes BWF, Video and TV become CWF, and any
                                        // other type is dropped. OHB is still called for records
                                        // that are dropped.
                                        switch (itemRecord.abc)
                                        {
                                            case ZALRELIN.Device.MediaType.Music:
                                                item = new BWF(album, itemRecord);
                                                break;
                                            case ZALRELIN.Device.MediaType.Video:
                                            case ZALRELIN.Device.MediaType.TV:
                                                item = new CWF(album, itemRecord);
                                                break;
                                            default:
                                                item = null;
                                                break;
                                        }
                                        if (null != item)
                                        {
                                            album.HBB.ListAdd(item);
                                            item.AU();
                                        }
                                    }
                                }
                            }
                            // AcceptChanges runs once all of the album's items are added, before
                            // the album's own AU.
                            album.HBB.AcceptChanges();
                            album.AU();
                        }
                    }
                }
                // Kept items that remain are appended after the library items. Albums whose key is
                // not in albumsById lose their kept items.
                using (IEnumerator<KeyValuePair<string, Dictionary<string, BWF>>> enumerator3 = preserved.GetEnumerator())
                {
                    while (enumerator3.MoveNext())
                    {
                        KeyValuePair<string, Dictionary<string, BWF>> entry = enumerator3.Current;
                        YVF target;
                        if (albumsById.TryGetValue(entry.Key, out target))
                        {
                            foreach (KeyValuePair<string, BWF> keptItem in entry.Value)
                            {
                                target.HBB.ListAdd(keptItem.Value);
                            }
                        }
                    }
                }
            }
        }
    }
}

/*
 * Keeps the device's playlist list in step with the handheld. A full read queues a package whose
 * DoSynchronize rebuilds the list from device records while keeping playlists that carry local
 * unsynced or pending-delete flags. Pushing changes queues each changed playlist's own work and
 * then runs it, and a merge runs a full read followed by a push. Results are recorded in rn, which
 * the merge-option logic consults, and the add capability follows the disk's state at each read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace A
{
    internal class WM6PlaylistSync : SRF, YEI, NBI, DBI, EHK, CHK, VGK, BHK, VXH
    {
        /// <summary>
        /// These are bit masks tested against a playlist's OB value, and a playlist can carry both,
        /// as in OB = 40 (8 | 32).
        /// </summary>
        private const int UnsyncedState = 8;
        private const int SyncDeleteState = 32;

        internal static string[] FileExtensions;
        /// <summary>
        /// Held per instance, so one device's disk state changes the capability of that device only.
        /// </summary>
        private AHK s_capability = AHK.AddRemoveSynchronize;
        private WM6PlaylistList m_PlaylistList;

        public WM6PlaylistSync(WM6Device device)
            : base(device)
        {
            m_PlaylistList = new WM6PlaylistList(this);
        }

        /// <summary>
        /// Five fixed extensions, shared by every instance through GC; the second entry is the same
        /// string that HC uses for FormatExt.
        /// </summary>
        static WM6PlaylistSync()
        {
            string[] extensions = new string[5];
            extensions[0] = VZF.I(33431);
            extensions[1] = VZF.I(35037);
            extensions[2] = VZF.I(35072);
            extensions[3] = VZF.I(35065);
            extensions[4] = VZF.I(35044);
            FileExtensions = extensions;
        }

        /// <summary>
        /// rn is set to Synchronizing before IB starts the package, so the SafelyMerge check in YB
        /// sees the run as not yet successful.
        /// </summary>
        public AGK Z(ZALRELIN.Device.SyncCompletedHandler callback, object state)
        {
            ITK package = CreateSyncPackage(callback, state);
            rn = ZGK.Synchronizing;
            package.IB();
            return package;
        }

        private ITK CreateSyncPackage(ZALRELIN.Device.SyncCompletedHandler callback, object state)
        {
            // Every package made here is also enqueued on rl.SyncQueue, including the one that XB
            // chains into its composite handle.
            ITK package = new ITK(new USK(DoSynchronize), null, callback, state);
            rl.SyncQueue.I(package);
            return package;
        }

        /// <summary>
        /// Synchronized locks on this instance, so two queued packages never rebuild the list at
        /// the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool DoSynchronize(ITK package, object state)
        {
            if (!rl.WM_VirtualDisk.I.EB)
            {
                s_capability &= ~AHK.AddSynchronize;
            }
            else
            {
                s_capability |= AHK.AddSynchronize;
            }
            rn = ZGK.Synchronizing;
            package.VF = 5;
            package.VE(rm.Z((ZALRELIN.Device.SyncCompletedHandler)null, WZF.I));
            BOF temporary = new BOF(this, true, null, WZF.I);
            // Everything below runs only when UE reports true for the temporary BOF; otherwise rn
            // becomes Failed and a log entry is written.
            if (package.UE(temporary))
            {
                package.ZF();
                VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(173423)), UPK.WriteEntryEvent);
                Dictionary<long, WM6Playlist> unsynced = new Dictionary<long, WM6Playlist>();
                Dictionary<long, WM6Playlist> deleted = new Dictionary<long, WM6Playlist>();
                // Local state is captured before the list is cleared. The loop walks backwards by
                // index and keys each playlist by TB, so two playlists with the same TB and the
                // same flag make Dictionary.Add throw.
                for (int i = m_PlaylistList.Count - 1; i >= 0; i--)
                {
                    WM6Playlist playlist = (WM6Playlist)m_PlaylistList[i];
                    if (((int)playlist.OB & UnsyncedState) == UnsyncedState)
                    {
                        unsynced.Add(playlist.TB, playlist);
                    }
                    if (((int)playlist.OB & SyncDeleteState) == SyncDeleteState)
                    {
                        deleted.Add(playlist.TB, playlist);
                    }
                }
                // From here on the dictionaries hold the only references to the locally changed
                // playlists.
                m_PlaylistList.ListClear();
                package.ZF();
                NHB();
                // The resource taken here with key 8 is released in the finally block, whether or
                // not reading the records throws.
                rl.WM6LowerLevelProviderService.I((ZALRELIN.Device.IOS.Protocols.AMDeviceResKey)8);
                try
                {
                    ICollection<APF.MediaRecord> records = temporary.VF.I();
                    package.ZF();
                    foreach (APF.MediaRecord record in records)
                    {
                        // Only Normal-category playlist records are loaded, and any id present in
                        // either dictionary is skipped so that the local copy takes its place.
                        if (record.MediaType == ZALRELIN.Device.MediaType.PlayList && record.Category == ZALRELIN.Device.MediaCategoryType.Normal)
                        {
                            if (!deleted.ContainsKey(record.Id) && !unsynced.ContainsKey(record.Id))
                            {
                                WM6Playlist playlist = new WM6Playlist(this, record);
                                m_PlaylistList.ListAdd(playlist);
                                playlist.AU();
                            }
                        }
                    }
                    package.ZF();
                    // Local copies are re-added unless their FAB is Invalid. A playlist with both
                    // flags sits in both dictionaries and is re-added once: for example, one with
                    // OB = 40 is added in this loop and skipped by the next.
                    foreach (KeyValuePair<long, WM6Playlist> pair in unsynced)
                    {
                        if (pair.Value.FAB != IWH.Invalid)
                        {
                            m_PlaylistList.ListAdd(pair.Value);
                        }
                    }
                    foreach (KeyValuePair<long, WM6Playlist> pair in deleted)
                    {
                        if (pair.Value.FAB != IWH.Invalid && !unsynced.ContainsKey(pair.Key))
                        {
                            m_PlaylistList.ListAdd(pair.Value);
                        }
                    }
                    // If anything above throws, rn stays Synchronizing and the exception
                    // propagates after the finally block runs.
                    rn = ZGK.Success;
                    ((FTB)m_PlaylistList).NHB();
                }
                finally
                {
                    rl.WM6LowerLevelProviderService.Z((ZALRELIN.Device.IOS.Protocols.AMDeviceResKey)8);
                    OHB();
                    if (VPK.I(UPK.DiagnosticsEvent))
                    {
                        VPK.I(string.Format(VZF.I(173482), rl.SC.DisplayName, m_PlaylistList.Count), UPK.DiagnosticsEvent);
                    }
                    VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(173557)), UPK.WriteEntryEvent);
                }
            }
            else
            {
                rn = ZGK.Failed;
                VPK.I(ZAG.I(rl.SC.DisplayName, VZF.I(173612)), UPK.WriteEntryEvent);
            }
            // The return value mirrors rn, so it is true only on the Success path.
            return rn == ZGK.Success;
        }

        public AGK AB(ZALRELIN.Device.SyncCompletedHandler callback, object state)
        {
            return AB(callback, (ZALRELIN.Device.SyncItemCompletedHandler)null, state);
        }

        public AGK AB(ZALRELIN.Device.SyncCompletedHandler callback, ZALRELIN.Device.SyncItemCompletedHandler itemCallback, object state)
        {
            AGK handle = AF(callback, itemCallback, state);
            return handle;
        }

        /// <summary>
        /// TE runs before GetChanges collects the changed playlists. Each playlist's AF result is
        /// queued through rm.I, and VE then starts the queued work with the caller's callback.
        /// </summary>
        public AGK AF(ZALRELIN.Device.SyncCompletedHandler callback, ZALRELIN.Device.SyncItemCompletedHandler itemCallback, object state)
        {
            TE();
            WM6Playlist[] changes = m_PlaylistList.GetChanges();
            for (int i = 0; i < changes.Length; i++)
            {
                // Each changed playlist's work is queued; VE below runs it.
                rm.I(changes[i].AF(itemCallback, state));
            }
            return VE(callback, state);
        }

        /// <summary>
        /// Two steps run in one RUK handle, a full read from the device and then ReloadChanges, and
        /// IB starts them.
        /// </summary>
        public AGK XB(ZALRELIN.Device.SyncCompletedHandler callback, object state)
        {
            RUK handle = new RUK(callback, state);
            handle.VF(CreateSyncPackage((ZALRELIN.Device.SyncCompletedHandler)null, WZF.I));
            handle.VF(new ITK(new USK(ReloadChanges), WZF.I));
            handle.IB();
            return handle;
        }

        /// <summary>
        /// Clears the list and then pushes whatever GetChanges reports; OnSyncCompleted accepts the
        /// changes only when the push reports Success.
        /// </summary>
        private bool ReloadChanges(ITK package, object state)
        {
            m_PlaylistList.Clear();
            TE();
            WM6Playlist[] changes = m_PlaylistList.GetChanges();
            for (int i = 0; i < changes.Length; i++)
            {
                rm.I(changes[i].AF((ZALRELIN.Device.SyncItemCompletedHandler)null, WZF.I));
            }
            return package.VE(VE(new ZALRELIN.Device.SyncCompletedHandler(OnSyncCompleted), WZF.I));
        }

        private void OnSyncCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.Success)
            {
                // Changes are accepted only on success, so a failed push leaves them unaccepted.
                m_PlaylistList.AcceptChanges();
                rn = ZGK.Success;
            }
            else
            {
                rn = ZGK.Failed;
            }
            ((FTB)m_PlaylistList).NHB();
        }

        /// <summary>
        /// OverrideHandheld finishes at once with a true TTK. SafelyMerge does the same when the
        /// last run succeeded and otherwise performs a full read through Z. MergeHandheld reads and
        /// then pushes through XB, and any other option throws ArgumentOutOfRangeException.
        /// </summary>
        public AGK YB(OBI option, ZALRELIN.Device.SyncCompletedHandler callback, object state)
        {
            switch (option)
            {
                case OBI.OverrideHandheld:
                    return new TTK(true, callback, state);
                case OBI.SafelyMerge:
                    if (rn == ZGK.Success)
                        return new TTK(true, callback, state);
                    return Z(callback, state);
                case OBI.MergeHandheld:
                    return XB(callback, state);
                default:
                    throw new ArgumentOutOfRangeException(VZF.I(4948));
            }
        }

        public AGK ZB(OBI option, ZALRELIN.Device.SyncCompletedHandler callback, object state)
        {
            return null;
        }

        public override APF TDB(long id)
        {
            return m_PlaylistList.OD(id);
        }

        public int SyncVersion
        {
            get
            {
                return ((FTB)m_PlaylistList).SyncVersion;
            }
        }

        public AHK CB
        {
            get
            {
                return s_capability;
            }
        }

        public string[] GC
        {
            get
            {
                return FileExtensions;
            }
        }

        public AXH HC
        {
            get
            {
                // A fixed audio target of 44,100 Hz, two channels and 128,000 bits per second.
                RQI format = new RQI();
                format.FileFourCC = UAN.I(VZF.I(67850));
                format.SampleRate = 44100;
                format.Channel = 2;
                format.AudioBitrate = 128000;
                format.AudioEncoder = UAN.I(VZF.I(67859));
                format.FormatExt = VZF.I(35037);
                return format;
            }
        }

        public WM6PlaylistList Playlists
        {
            get
            {
                return m_PlaylistList;
            }
        }

        AFI YEI.LX
        {
            get
            {
                return m_PlaylistList;
            }
        }

        public override int XE
        {
            get
            {
                return 20;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
namespace ZALRELIN.Device.Helpers.IOS
{
    /// <summary>
    /// Sync to the device.
    /// </summary>
    class KSF : QXF
    {
        #region Variable definitions

        internal const string MediaLibrary = "/Airlock/Media/";
        
        /// <summary>The path to iTunes db.</summary>
        private const string ITUNES_DB_PATH = "/iTunes_Control/Sync/Media";
        /// <summary>The path to the sync file to create.</summary>
        private const string SYNC_PLIST_FILE_PATH = "/iTunes_Control/Sync/Media/Sync_{0:D8}.plist";
        /// <summary>The path to the signature of the sync file to create.</summary>
        private const string SYNC_PLIST_FILE_PATH_SIGNATURE = "/iTunes_Control/Sync/Media/Sync_{0:D8}.plist.cig";
        #endregion

        #region Constructor

        /// <summary>
        /// Create a new <see cref="KSF"/> instance.
        /// </summary>
        /// <param name="ios">
        /// The <see cref="XYE"/> instance that represents the device.
        /// </param>
        /// <param name="synchronize">
        /// The collection defining the changes to apply to the device
        /// (as well as the media's tags).
        /// </param>
        /// <param name="handler">
        /// The optional handler to be invoked when the sync operation
        /// has completed.
        /// </param>
        /// <param name="userState">
        /// The user-data value to be passed to the event handler when the
        /// operation has completed.
        /// </param>
        public KSF(XYE ios, IList<RXF> synchronize,
            ZALRELIN.Device.SyncCompletedHandler handler, object userState)
            : base(ios, synchronize, FCF.Break, handler, userState)
        {
        }
        #endregion

        #region Sync Operations

        /// <summary>
        /// Synchronize the device in the background.
        /// </summary>
        protected override bool I(object arg)
        {
            // Stays false when the device check fails, or when the outbound list is empty, so an
            // empty sync reports failure.
            bool success = false;

            base.VF = 7;

            if (aqu())
            {
                base.ZF();

                int cnt;
                TQK outboundMessage = Outbound(out cnt);
                // Outbound never gives back a negative count, so the first message is always sent
                // once the check passes, even with no items in it.
                if (cnt >= 0)
                {
                    success = Execute(outboundMessage, afp);
                    // The closing message is sent only when at least one pending item gives a
                    // closing record. Its result then replaces the first result.
                    outboundMessage = Finish(out cnt);
                    if (cnt > 0)
                    {
                        success = Execute(outboundMessage, UGG.I);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Execute the outbound message in the device.
        /// </summary>
        /// <param name="outbound">
        /// The outbound message.
        /// </param>
        /// <param name="mediaToSync">The media to sync to the device.</param>
        protected bool Execute(TQK outbound, ICollection<RXF> mediaToSync)
        {
            // Returns true only when the device's sync reply reports success. Any exception or
            // cancellation leaves it false.
            bool success = false;
            int itemCount = 0;
            base.ZF();
            if (aqu())
            {
                if (VF())
                {
                    AGK handle = aqt();
                    AGK archiveOp = base.VF(
                        new ZALRELIN.Device.SyncCompletedHandler(OnArchiveCompleted), WZF.I);
                    try
                    {
                        base.ZF();
                        if (!afo.GB(VZF.I(66897)))
                        {
                            afo.HB(VZF.I(66897));
                        }
                        // Looks for the first number from 1 up that has no file yet. The same
                        // number names the plist and its signature, and it is also written into
                        // the message.
                        string dbFileName = string.Empty;
                        // afq is a field, so the number found here is kept for the next Outbound
                        // and Finish messages. If the loop runs out or is cancelled, afq is one
                        // past the last number tried.
                        for (afq = 1; afq < 1000000 && !base.RB; ++afq)
                        {
                            NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;
                            dbFileName = string.Format(nfi, VZF.I(66950), afq);
                            if (!afo.FB(dbFileName))
                            {
                                break;
                            }
                        }
                        // The number is written after the search so that the device reads the same
                        // number that names the file.
                        outbound[VZF.I(36226)] = afq;
                        if (!base.RB)
                        {
                            // dbFileName is empty only when the loop never ran. That means afq
                            // started at or above the limit or the job was already cancelled.
                            if (!String.IsNullOrEmpty(dbFileName))
                            {
                                // Update the sync database on the device
                                byte[] database = IDF.I(outbound);
                                byte[] dbSignature = base.VF.DB(database);
                                VF(afo, dbFileName, database);
                                // The signature file is written only when a signature was made.
                                // The plist is written either way.
                                if (dbSignature != null)
                                {
                                    NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;
                                    string dbSignFileName = string.Format(nfi, VZF.I(67039), afq);
                                    VF(afo, dbSignFileName, dbSignature);
                                }
                                if (VPK.I(UPK.Verbose))
                                {
                                    VPK.I(ZAG.I(VZF.I(36243), outbound.ToString()), UPK.Verbose);
                                }
                            }
                        }
                        base.ZF();
                        if (!base.RB)
                        {
                            // The device is told to read the sync files only after they are
                            // written, so it never finds a half-written plist.
                            YF();
                            // Only items that are LSF media can be copied. Other items in
                            // mediaToSync are skipped without notice.
                            List<LSF> mediaResync = new List<LSF>();
                            if (mediaToSync != null)
                            {
                                foreach (RXF item in mediaToSync)
                                {
                                    LSF media = XGG.I(item);
                                    if (media != null)
                                    {
                                        mediaResync.Add(media);
                                    }
                                }
                            }
                            if (AG())
                            {
                                base.ZF();
                                // Each request the device sends is answered until the session ends
                                // or is cancelled. A null request counts for nothing and the wait
                                // goes on.
                                while (base.AE && !afr.I)
                                {
                                    TQK msgSyncData = afr.aqw();
                                    if (msgSyncData != null)
                                    {
                                        itemCount += CopyMedia(mediaResync, msgSyncData);
                                    }
                                }
                                success = afr.AB;
                            }
                            else
                            {
                                base.ZF();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        VPK.Z(VZF.I(36170), ex);

                        // The exception is kept on the job and its message stored so that callers
                        // can read why the sync failed.
                        base.VF = ex;
                        CB = ex.Message;

                        base.WF(2);
                    }
                    finally
                    {
                        // A cancelled run is marked the same way as a failed one.
                        if (base.RB)
                        {
                            base.WF(2);
                        }
                        base.ZF();
                        // The handle and archive operation are released even after an exception,
                        // so the device is not left locked.
                        base.VE(handle);
                        handle.AB();
                        archiveOp.AB();
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Handles the archive operation completion
        /// (executed on the background thread).
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="arg">
        /// The completion information for the operation.
        /// </param>
        private void OnArchiveCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs arg)
        {
            // Only a failed archive ends the pending items. On success they finish through the
            // normal path.
            IHK result = arg.Result;
            if (result != IHK.Failed)
            {
                return;
            }
            // finish all the items that are still pending
            base.WF = false;
            foreach (RXF dt in afp)
            {
                // Items already done are skipped so that their completion is not reported twice.
                if (!((TSK)dt).IsCompleted)
                {
                    ((KTK)dt).AB();
                }
            }
        }
        /// <summary>
        /// Tell all the data items that the synchronization is over.
        /// </summary>
        protected override void LC(EventArgs e)
        {
            // Every item is told the sync is over, even ones already done or cancelled.
            foreach (RXF dt in afp)
            {
                ((KTK)dt).AB();
            }
        }

        /// <summary>
        /// Copy the media requested by the device.
        /// </summary>
        /// <param name="media">The media items to copy.</param>
        /// <param name="syncData">The request sent by the device.</param>
        /// <returns>The number of media items copied.</returns>
        private int CopyMedia(ICollection<LSF> media, TQK syncData)
        {
            int copied = 0;
            // The files the device asked for, keyed by the name each media item matches through
            // MC. Entries that no item covers are answered with an error below.
            Dictionary<string, QXF.OXF> requested = base.VF(syncData);
            if (media != null)
            {
                // The media folder is made only when there is something to copy.
                if (media.Count > 0)
                {
                    if (!afo.GB(VZF.I(67136)))
                    {
                        afo.HB(VZF.I(67136));
                    }
                    foreach (LSF item in media)
                    {
                        if (base.RB)
                        {
                            break;
                        }
                        // Items already done are skipped even when the device asks for them again.
                        if (!((KTK)item).RB)
                        {
                            QXF.OXF entry;
                            if (requested.TryGetValue(item.MC, out entry))
                            {
                                if (CopyMediaItem(item, entry))
                                {
                                    copied++;
                                }
                            }
                        }
                    }
                }
            }
            // Every request still not answered gets a -1 reply, so the device does not wait for
            // files that will never come.
            foreach (KeyValuePair<string, QXF.OXF> pair in requested)
            {
                if (base.RB)
                {
                    break;
                }
                if (!pair.Value.aga)
                {
                    WF(pair.Key, pair.Value.afz, -1);
                }
            }
            return copied;
        }

        /// <summary>
        /// Copy a single media item to the device.
        /// </summary>
        private bool CopyMediaItem(LSF item, QXF.OXF entry)
        {
            bool success = false;
            // The item is run with this job's progress handler, so its copy progress shows up in
            // the overall progress.
            success = item.VF(afl, new ProgressChangedEventHandler(base.VF));
            if (success)
            {
                VPK.I(UPK.Verbose, VZF.I(67167), entry.I, item.WF);
                success = XF(entry.I, entry.afz, item.WF);
            }
            else
            {
                // A failed copy is answered with -1 so the device stops waiting for this file.
                WF(entry.I, entry.afz, -1);
            }
            ((KTK)item).ZE(success);
            // Marked as handled whatever the result, so the final loop in CopyMedia does not
            // answer this request again.
            entry.aga = true;
            return success;
        }

        /// <summary>
        /// Build the outbound message dictionary.
        /// </summary>
        /// <returns>
        /// Returns the <see cref="TQK"/> holding the message.
        /// </returns>
        private TQK Outbound(out int syncCount)
        {
            TQK message = new TQK();
            RQK itemList = new RQK();
            message.Add(VZF.I(36349), itemList);
            message.Add(VZF.I(36226), afq);
            message.Add(VZF.I(36207), DateTime.Now);

            // Despite its name, FindGarbage fills the list with both removals and new-media
            // records.
            FindGarbage(itemList);

            // The number of operations, 0 when nothing is pending. It is never negative.
            syncCount = itemList.Count;
            return message;
        }

        /// <summary>
        /// Collect the items to remove from and to add to the device.
        /// </summary>
        /// <param name="toRemove">The list of operations.</param>
        private void FindGarbage(RQK toRemove)
        {
            foreach (RXF item in afp)
            {
                if (((KTK)item).RB)
                {
                    continue;
                }
                JHK meta = ((ZTB)item).VF;
                switch (meta)
                {
                case JHK.Remove:
                    // Items with no device path are skipped, because without one no removal record
                    // can be made.
                    if (!String.IsNullOrEmpty(item.VF))
                    {
                        TQK toRem = new TQK();
                        toRemove.Add(toRem);
                        toRem.I(VZF.I(36393),
                            String.Format(VZF.I(36458), item.VF));
                        // The item id is sent as a long, to match the id type used elsewhere in
                        // the device record.
                        toRem.Add(VZF.I(36412), (long)item.VF);
                    }
                    break;

                case JHK.Add:
                    LSF media = XGG.I(item);
                    if (media != null)
                    {
                        TQK metadata = media.WF;
                        if (metadata != null)
                        {
                            // The record of a new item is built and cached on first use, so the
                            // same object is sent each time.
                            toRemove.Add(metadata);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Build the closing message dictionary.
        /// </summary>
        private TQK Finish(out int removeCount)
        {
            TQK message = new TQK();
            RQK itemList = new RQK();
            message.Add(VZF.I(36349), itemList);
            message.Add(VZF.I(36226), afq);
            message.Add(VZF.I(36207), DateTime.Now);

            CountGarbage(itemList);

            removeCount = itemList.Count;
            return message;
        }

        /// <summary>
        /// Collect the closing records for the media items.
        /// </summary>
        /// <param name="toRemove">The list of records.</param>
        private void CountGarbage(RQK toRemove)
        {
            foreach (RXF item in afp)
            {
                if (((KTK)item).RB)
                {
                    continue;
                }
                LSF media = XGG.I(item);
                if (media != null)
                {
                    // Media items with a path get a closing record. This is the same shape as a
                    // removal record.
                    if (!String.IsNullOrEmpty(item.VF))
                    {
                        TQK toRem = new TQK();
                        toRemove.Add(toRem);
                        toRem.I(VZF.I(36393),
                            String.Format(VZF.I(36458), item.VF));
                        toRem.Add(VZF.I(36412), (long)item.VF);
                    }
                }
            }
        }
        #endregion
    }
}

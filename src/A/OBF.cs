/*
 * Manages the calendar list (QBF) and event list (RBF) of one device, together with a sync state
 * and a queue of pending commands. A pull clears both lists and refills them. It runs a GCF
 * command and, if device.ZB.GZ succeeds, a BCF read of the local database copy, and then accepts
 * the changes. A push runs an HCF command and, on success, clears both lists and returns the state
 * to NotSynced. Edits made to entries or lists are queued through HZ and later drained by
 * WriteChanges. WriteChanges batches the queued JCF commands into one ICF and runs the queued QFB
 * commands inside a device database session.
 */
using System;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.AFC;
using ZALRELIN.Device.IOS.Wireless;

namespace A
{
    internal class OBF : CKH, YMH, XJK, UJK, QJK, TJK
    {
        private readonly CNF device;
        private readonly RBF events;
        private readonly QBF calendars;
        /// <summary>
        /// Starts at NotSynced. It becomes ReadFromDevice during a pull, then NeedSynced or
        /// SyncFailed after it, and NotSynced again after a successful push.
        /// </summary>
        private RJK syncState = RJK.NotSynced;
        /// <summary>
        /// Lists and entries add commands here through HZ; WriteChanges takes out the JCF and QFB
        /// commands by type.
        /// </summary>
        private readonly WNK commandQueue;
        #region Sync logic

        /// <summary>
        /// Builds a pull with forceRefresh false, so ZBF downloads the database copy again only
        /// when the cached copy is missing or stale. It calls FB on the command and returns that
        /// same command.
        /// </summary>
        public MMK KB(BKK callBack, object tag)
        {
            RLK item = GZ(false, callBack, tag);
            item.FB();
            return item;
        }

        /// <summary>
        /// Wraps PullFromDevice in a DLK and boxes forceRefresh as the parameter, which
        /// PullFromDevice unboxes again.
        /// </summary>
        public RLK GZ(bool forceRefresh, BKK callBack, object tag)
        {
            return new RLK(new DLK(PullFromDevice), (object)forceRefresh, callBack, tag);
        }

        private bool PullFromDevice(RLK item, object param)
        {
            // Locking the event list's SyncRoot keeps two pulls from clearing and refilling the
            // lists at the same time, as long as every other writer locks the same root.
            lock (this.QD.SyncRoot)
            {
                this.syncState = RJK.ReadFromDevice;

                // This is the forceRefresh flag from GZ; it is passed on to BCF and from there to
                // ZBF.
                bool remoteChanged = (bool)param;
                bool remoteSucc = false;

                // Both lists are emptied first, so the read rebuilds every entry instead of
                // merging into old ones.
                this.RD.ListClear();
                this.QD.ListClear();

                GCF syncDevice = new GCF(this, null, null);
                bool localSucc = item.KE(syncDevice, null, TNK.Normal, 0.05);

                // If this step fails, the BCF read is skipped and remoteSucc stays false.
                remoteSucc = this.device.ZB.GZ(item, 0.9);
                if (remoteSucc)
                {
                    BCF readCommand = new BCF(this, remoteChanged, null, null);
                    // Because of the "|| localSucc", a failed BCF read still counts as success
                    // when the GCF step succeeded.
                    remoteSucc = item.KE(readCommand, null, TNK.Normal, item.VF) || localSucc;
                }

                // Entries loaded from the device are accepted here so that GetChanges does not
                // report them as edits and send them back on the next write.
                this.RD.AcceptChanges();
                this.QD.AcceptChanges();

                // Either step succeeding gives NeedSynced. For example, if GCF succeeds and
                // device.ZB.GZ fails, the state is NeedSynced but the method still returns false.
                if (remoteSucc || localSucc)
                {
                    this.syncState = RJK.NeedSynced;
                }
                else
                {
                    this.syncState = RJK.SyncFailed;
                }
                return remoteSucc;
            }
        }

        /// <summary>
        /// SetObject_2 is combined ahead of the caller's callback, so the state is already updated
        /// when the caller is notified.
        /// </summary>
        public MMK AB(BKK callBack, object tag)
        {
            BKK cCB = new BKK(SetObject_2);
            cCB = (BKK)Delegate.Combine(cCB, callBack);
            RLK command = new HCF(this, cCB, tag);
            bool succ = command.FB();
            return command;
        }

        /// <summary>
        /// After a completed push, the lists are cleared and the state is reset to NotSynced. BB
        /// skips reading only while NeedSynced, so the next pull reads the device again.
        /// </summary>
        private void SetObject_2(object sender, CKK e)
        {
            if (e.IB == AKK.Comleted)
            {
                this.RD.ListClear();
                this.QD.ListClear();
                this.syncState = RJK.NotSynced;
            }
            else
            {
                this.syncState = RJK.SyncFailed;
            }
        }
        #endregion Sync logic

        /// <summary>
        /// Dispatches Test, Pull and Push. Test and a skipped Pull return an already successful GMK
        /// without touching the device.
        /// </summary>
        public MMK BB(ZMH command, BKK callBack, object tag)
        {
            switch (command)
            {
                case ZMH.Test:
                    return new GMK(true, callBack, tag);
                case ZMH.Pull:
                    // While NeedSynced, the lists already hold a completed read and are reused.
                    // Any other state, including SyncFailed, reads again through KB.
                    if (SyncState == RJK.NeedSynced)
                    {
                        return new GMK(true, callBack, tag);//status unchanged
                    }
                    else
                    {
                        return KB(callBack, tag);
                    }
                case ZMH.Push:
                    return this.AB(callBack, tag);
            }
            // Any ZMH value other than Test, Pull or Push ends here.
            throw new System.ArgumentOutOfRangeException(XNF.I(4555));
        }

        /// <summary>
        /// Returns a started ABB only for Pull on a device whose NC.CR.Major is 8 or more. Every
        /// other case returns null, which callers must handle.
        /// </summary>
        public MMK CB(ZMH command, BKK callBack, object tag)
        {
            if (device.NC.CR.Major >= 8)
            {
                switch (command)
                {
                    case ZMH.Pull:
                        ABB item = new ABB(this.device.PC, callBack, tag);
                        ((RLK)item).FB();
                        return item;
                }
            }
            return null;
        }

        public VJK OB
        {
            get { return VJK.IOSDevice; }
        }

        public MMK LB(BKK callBack, object tag)
        {
            // SetApp_2 is combined ahead of the caller's callback, so the accepted state is in
            // place when the caller is notified.
            ICF command = new ICF(this, (BKK)Delegate.Combine(new BKK(SetApp_2), callBack), tag);
            ((RLK)command).FB();
            return command;
        }

        /// <summary>
        /// Accepting changes after a completed write keeps the written entries out of the next
        /// GetChanges, so they are not sent twice.
        /// </summary>
        private void SetApp_2(object sender, CKK e)
        {
            if (e.IB == AKK.Comleted)
            {
                this.RD.AcceptChanges();
                this.QD.AcceptChanges();
            }
        }

        public RBF QD
        {
            get { return events; }
        }

        public QBF RD
        {
            get { return calendars; }
        }

        /// <summary>
        /// The explicit CKH members expose the same two lists under the same names: RD is the
        /// calendars and QD is the events.
        /// </summary>
        FKH CKH.RD
        {
            get
            {
                return calendars;
            }
        }

        GKH CKH.QD
        {
            get
            {
                return events;
            }
        }

        public CNF Device
        {
            get { return device; }
        }

        public RJK SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            // Adds the HZ values of the event and calendar lists; for example, 3 and 4 give 7.
            get { return QD.HZ + RD.HZ; }
        }

        public SJK PB
        {
            get
            {
                return SJK.Bidirectional;
            }
        }


        /// <summary>
        /// Returns true whatever commandQueue.I() yields.
        /// </summary>
        public bool AN()
        {
            int lockCount = this.commandQueue.I();
            return true;
        }

        public void BN()
        {
            this.commandQueue.I();
        }

        public MMK DN()
        {
            return DN(null, null);
        }

        public MMK DN(BKK callBack, object tag)
        {
            return this.commandQueue.I(callBack, tag);
        }

        /// <summary>
        /// Single commands go to the queue through commandQueue.I or commandQueue.Z. Lists and
        /// entries use HZ to queue their commands.
        /// </summary>
        internal void GZ(RLK command)
        {
            this.commandQueue.I(command);
        }

        internal void HZ(RLK command)
        {
            this.commandQueue.Z(command);
        }

        internal MMK GZ(RLK command, BKK callBack, object tag)
        {
            return this.commandQueue.I(command, callBack, tag);
        }

        public MMK GZ(BKK callBack, object tag)
        {
            return this.commandQueue.Z(callBack, tag);
        }

        /// <summary>
        /// With nothing queued (AB is 0), this returns true without contacting the device.
        /// </summary>
        private bool FlushChanges(RLK item, object param)
        {
            if (this.commandQueue.AB > 0)
            {
                return this.WriteChanges(item, null);
            }
            return true;
        }

        /// <summary>
        /// The JCF results and the item command results are ANDed together, so any single failure
        /// makes the whole write return false.
        /// </summary>
        private bool WriteChanges(RLK item, object param)
        {
            bool succ = true;
            JCF[] objs = this.commandQueue.I<JCF>();
            QFB[] itemCommands = this.commandQueue.I<QFB>();
            if (objs.Length > 0)
            {
                // All queued JCF commands are handed to one ICF, so a single write command covers
                // every object edit.
                ICF writeCommand = new ICF(this, null, null);
                writeCommand.UF(objs);
                succ = item.KE(writeCommand, 1.0);
            }

            if (itemCommands.Length > 0)
            {
                // The using blocks dispose of the database and the session even when a command
                // fails.
                using (LFB session = new LFB(this.device.PC))
                {
                    if (((RFB)session).AB())
                    {
                        using (MFB database = session.DB)
                        {
                            // The item commands run only when the session opens and CB is true.
                            // Otherwise they are skipped and the flush fails.
                            if (database.CB)
                            {
                                foreach (QFB command in itemCommands)
                                {
                                    // Each command is given the open session before it runs,
                                    // because it must work inside this session.
                                    command.UF = session;
                                    succ &= item.KE((RLK)command);
                                }
                            }
                            else
                            {
                                succ = false;
                            }
                        }
                    }
                    else
                    {
                        succ = false;
                    }
                }
            }
            return succ;
        }

        /// <summary>
        /// A constant -1.
        /// </summary>
        public int ZM
        {
            get
            {
                return -1;
            }
        }
    }
}

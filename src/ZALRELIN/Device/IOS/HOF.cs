/*
 * Note sync provider for an iOS device. FromProcessor pulls data from the device while holding a
 * monitor on the note list's sync root. It chains three weighted steps and sets the list's sync
 * state from their results. ToDevice and the built-in-browser read run their own runners and
 * update the note list through handlers that run before the caller's handler. Per-item work is
 * queued through a locker object and executed in ProcessRecords, where removals run as one batch
 * and database syncs share one transaction.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using ZALRELIN.Device;


namespace ZALRELIN.Device.IOS
{
    internal class HOF: XBI, NBI, FHK, DBI, CHK, VGK, BHK
    {
        private NYF m_vdir;
        private NOF mNoteSync;
        private YUK mLocker;

		/// <summary>
		/// Sync data from device.
        /// </summary>
        public AGK FromDevice(SyncCompletedHandler handler, object state)
        {
            // Starts the runner built by the overload below and returns it as the asynchronous
            // handle.
            ITK runner = FromDevice(false, handler, state);
            runner.Start();
            return runner;
        }

		/// <summary>
		/// Sync data from device.
		/// </summary>
        public ITK FromDevice(bool makeSureChanged, SyncCompletedHandler handler, object state)
        {
            return new ITK(new USK(FromProcessor), makeSureChanged, handler, state);
        }

        private bool FromProcessor(ITK thisRunner, object state)
        {
            object syncRoot = mNoteSync.SyncRoot;
            // Other code that locks the same sync root waits until the list has been cleared,
            // refilled and accepted.
            Monitor.Enter(syncRoot);
            try
            {
                // The state must be a boxed bool; any other value makes this cast throw
                // InvalidCastException.
                bool ret = (bool)state;

                bool ok2 = false;

                mNoteSync.ListClear();

                ROF dr = new ROF(this, null, WZF.Empty);
                bool ok = thisRunner.WaitFor(dr, (string)null, default(NHK), 0.05);
                // The QOF step runs only if the address-book sync succeeds; otherwise the result
                // stays false.
                ok2 = m_vdir.AddressBook.Sync(thisRunner, default(YGK), 0.9);
                if(ok2)
                {
                    QOF dr1 = new QOF(this, ret, null, WZF.Empty);
                    bool be;

                    // If QOF fails, the outcome falls back to the ROF result, so ROF succeeding
                    // with QOF failing still gives true.
                    if(!thisRunner.WaitFor(dr1, (string)null, default(NHK), thisRunner.ProgressWeight))
                    {
                        be = ok;
                    }
                    else
                    {
                        be = true;
                    }
                    ok2 = be;
                }

                // Changes are accepted on every path, whether the steps succeeded or failed.
                mNoteSync.AcceptChanges();
                // Done needs both results. For example, ROF failing while the address book and QOF
                // succeed returns true but leaves the state None.
                if(ok2 && ok != false)
                {
                    mNoteSync.SyncState = ZGK.Done;
                }
                else
                {
                    mNoteSync.SyncState = ZGK.None;
                }

                return ok2;
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }

		/// <summary>
		/// Sync data to device.
		/// </summary>
        public AGK ToDevice(SyncCompletedHandler handler, object state)
        {
            SyncCompletedHandler eventHandler = new SyncCompletedHandler(OnToDeviceCompleted);
            // Delegate.Combine keeps the order, so OnToDeviceCompleted updates the note list
            // before the caller's handler runs.
            eventHandler = (SyncCompletedHandler)Delegate.Combine(eventHandler, handler);
            ITK runner = new SOF(this, eventHandler, state);
            bool b = runner.Start();

            return runner;
        }

        void OnToDeviceCompleted(object sender, SyncCompletedEventArgs e)
        {
            // On success the list is cleared, accepted and marked Done. Any other result marks it
            // None, so a later SyncToDevice pulls from the device again.
            if( e.Result == IHK.OK )
            {
                mNoteSync.ListClear();
                mNoteSync.AcceptChanges();
                mNoteSync.SyncState = ZGK.Done;
            }
            else
            {
                mNoteSync.SyncState = ZGK.None;
            }		
        }

        public AGK SyncWithComputer(OBI mode, SyncCompletedHandler handler, object state)
        {
            switch(mode)
            {
                case OBI.ImportTransfer:
                    return new TTK(true, handler, state);
                case OBI.SyncToDevice:
                    // Already in sync, so a TTK built with true is returned instead of pulling
                    // from the device again.
                    if(SyncState == ZGK.Done)
                    {
                        return new TTK(true, handler, state);
                    }
                    else
                    {
                        return this.FromDevice(handler, state);
                    }
                case OBI.SyncToIPod:
                    return ToDevice(handler, state);
                default:
                    throw new ArgumentOutOfRangeException(VZF.I(4948));
            }
        }

        public AGK DownloadRingtone(QBI mode, SyncCompletedHandler handler, object state)
        {
            // A runner is returned only for modes other than DeviceToComputer on an unlocked
            // device; otherwise the result is null, which callers must handle.
            if( mode != QBI.DeviceToComputer )
            {
                if( !m_vdir.VirtualDir.DeviceInfo.IsLocked )
                {
                    CPF runner = new CPF(m_vdir, handler, state);
                    bool b = runner.Start();

                    return runner;
                }
            }

            return null;
        }

        public AGK UploadRingtone(OBI mode, SyncCompletedHandler handler, object state)
        {
            // Only SyncToDevice on an unlocked device gets a runner; every other case returns
            // null.
            if(mode == OBI.SyncToDevice)
            {
                if(!m_vdir.VirtualDir.DeviceInfo.IsLocked)
                {
                    CPF runner = new CPF(m_vdir, handler, state);
                    bool b = runner.Start();
                    
                    return runner;
                }
            }

            return null;
        }

        public DHK EntityType
        {
            get
            {
                return DHK.Note;
            }
        }

        public AGK GetFromDeviceBuiltinBrowser(SyncCompletedHandler handler, object state)
        {
            // OnNotesReceived is combined first, so it accepts changes before the caller's handler
            // runs.
            SyncCompletedHandler eventHandler = (SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(OnNotesReceived), handler);
            VOF runner = new VOF(this, eventHandler, state);
            bool b = runner.Start();

            return runner;
        }

        void OnNotesReceived(object sender, SyncCompletedEventArgs e)
        {
            if( e.Result == IHK.OK )
            {
                NoteSync.AcceptChanges();
            }
        }

        public NOF NoteSync
        {
            get { return mNoteSync; }
        }

        CCI XBI.NoteSync
        {
            get { return mNoteSync; }
        }

        public NYF Context
        {
            get { return m_vdir; }
        }

        public ZGK SyncState
        {
            get
            {
                return mNoteSync.SyncState;
            }
        }

        public int SyncVersion
        {
            get
            {
                return mNoteSync.SyncVersion;
            }
        }

		public AHK SupportedTransferModes
		{
		    get { return AHK.Both; }
		}

		public string BasePath
		{
		    get {
		        string path1 = ZOK.Combine(HVF.Default, m_vdir.VirtualDir.DeviceId, VZF.I(5221));
		        string path = ZOK.Combine(path1, VZF.I(20963));
		        return path;
		    }
		}

        public bool LockSyncState()
        {
            // The lock count is discarded, and true is returned every time.
            int k = mLocker.Lock();
            return true;
        }

        public void UnlockSyncState()
        {
            mLocker.UnLock();
        }

        public AGK ParseSyncMemos()
        {
            // Passes -1 as the message id, with no handler or state.
            return ParseSyncMemos(-1, null, WZF.Empty);
        }

        public AGK ParseSyncMemos(int messageId, SyncCompletedHandler handler, object state)
        {
            return mLocker.Run(messageId, handler, state);
        }

        internal void RecordParseSyncMemos(ITK trans)
        {
            mLocker.Replace(trans);
        }

        internal void SyncMemosDeviceToPC(ITK trans)
        {
            mLocker.Synchronize(trans);
        }
        
        public AGK ParseSyncMemos(SyncCompletedHandler handler, object state)
        {
            return mLocker.ListenSync(handler, state);
        }

        bool ProcessPending(ITK trans, object state)
        {
            // An empty queue counts as success without running anything.
            return mLocker.Size <= 0 ? true : ProcessRecords(trans, WZF.Empty);
        }

        bool ProcessRecords(ITK trans, object state)
        {
            bool ok = true;
            // Queued items are gathered by type: TOF removals and NBF database syncs.
            ICollection<TOF> records = mLocker.Bind<TOF>();
            ICollection<NBF> syncs = mLocker.Bind<NBF>();

            if(records.Count > 0)
            {
                // All removals run through one VOF runner, waited on with 1.0 as its last
                // argument.
                VOF d = new VOF(this, null, WZF.Empty);
                d.SetRecords(records);
                ok = trans.WaitFor(d, 1.0);
            }

            if(syncs.Count > 0)
            {
                using(JBF adb = new JBF(m_vdir.VirtualDir))
                {
                    if(adb.Open())
                    {
                        // Every NBF item shares this one opened database and transaction. If
                        // opening fails or the transaction is inactive, they are skipped and ok
                        // keeps the removal result.
                        using(KBF tr = adb.Transaction)
                        {
                            if( tr.IsActive )
                            {
                                foreach(NBF nbf in syncs)
                                {
                                    nbf.Database = adb;
                                    // The compound &= always evaluates WaitFor, so every item runs
                                    // even after one fails, and any failure makes the result
                                    // false.
                                    ok &= trans.WaitFor(nbf);
                                }
                            }
                        }
                    }
                }
            }
            return ok;
        }

        public bool IsLocked
        {
            get
            {
                return mLocker.IsLocked;
            }
        }

        public int Priority
        {
            get
            {
                return -1;
            }
        }
    }
}

/*
 * Coordinates calendar sync through one WNK eventProcessor and the NCF calendarList. AB builds a
 * GNK that, when refreshing a list not yet retrieved, first queues the list's own load, then
 * always queues IZ. IZ clears the list, queues an RCF and waits on DN; DN's completion handler
 * GZ(object, CKK) sets SyncState to retrieved or failed. HZ(RLK, object) gathers pending PCF steps
 * into one SCF run, and CB picks a device preparation task from the context flags.
 */
using System;

namespace ZALRELIN.Device.IOS.Calendars
{
    class LCF : NKH, YMH
    {
        private CNF context;
        private NCF calendarList;
        /// <summary>
        /// All task queueing and running goes through this processor.
        /// </summary>
        private WNK eventProcessor;

        /// <summary>
        /// Passes false, so ZP(bool) skips eventProcessor.I(). Only an explicit ZP() reaches that
        /// call, and it also suppresses finalization.
        /// </summary>
        ~LCF()
        {
            ZP(false);
        }

        public void ZP()
        {
            ZP(true);
            GC.SuppressFinalize(this);
        }

        private void ZP(bool fromEvent)
        {
            if (fromEvent)
            {
                eventProcessor.I();
            }
        }

        public bool AN()
        {
            int result = eventProcessor.I();
            return true;
        }

        public void BN()
        {
            eventProcessor.I();
        }

        public MMK DN()
        {
            return DN(null, DOF.I);
        }

        public MMK DN(BKK callback, object userData)
        {
            return eventProcessor.I(callback, userData);
        }

        internal void GZ(RLK task)
        {
            eventProcessor.I(task);
        }

        internal void HZ(RLK task)
        {
            eventProcessor.Z(task);
        }

        internal MMK GZ(RLK task, BKK callback, object userData)
        {
            return eventProcessor.I(task, callback, userData);
        }

        public MMK GZ(BKK callback, object userData)
        {
            return eventProcessor.Z(callback, userData);
        }

        /// <summary>
        /// Returns true without doing any work when eventProcessor.AB is zero or less; otherwise
        /// the result depends on batching the pending PCF steps.
        /// </summary>
        private bool GZ(RLK task, object userData)
        {
            return (eventProcessor.AB <= 0 || HZ(task, DOF.I));
        }

        private bool HZ(RLK task, object userData)
        {
            bool success = true;
            // Pending PCF steps run together as a single SCF sub-task with weight 1.0. When there
            // are none, success stays true.
            PCF[] tasks = eventProcessor.I<PCF>();
            if (tasks.Length > 0)
            {
                success = task.KE(new SCF(this, tasks, null, DOF.I), 1.0);
            }

            return success;
        }

        public MMK AB(BKK callback, object userData)
        {
            return AB(true, callback, userData);
        }

        public MMK AB(bool refresh, BKK callback, object userData)
        {
            GNK task = new GNK(callback, userData);

            // With refresh on, a list not yet in SyncInfoRetrieved is loaded first, so IZ sees the
            // state that load produced.
            if (refresh)
            {
                if (calendarList.SyncState != RJK.SyncInfoRetrieved)
                {
                    task.UF(calendarList.GZ(null, DOF.I));
                }
            }

            task.UF(new RLK(new DLK(IZ), DOF.I));

            bool success = task.FB();

            return task;
        }

        /// <summary>
        /// Returns false when sync info was never retrieved and true when the list is empty.
        /// Otherwise it clears the list, queues an RCF, and the outcome rests on the DN task whose
        /// callback is GZ(object, CKK).
        /// </summary>
        private bool IZ(RLK task, object userData)
        {
            if (calendarList.SyncState == RJK.SyncInfoRetrieved)
            {
                if (calendarList.Count == 0)
                {
                    return true;
                }
                else
                {
                    bool flag = AN();
                    calendarList.Clear();
                    eventProcessor.I(new RCF(this, null, DOF.I));

                    return task.EE(DN(new BKK(GZ), DOF.I));

                }
            }

            return false;
        }

        /// <summary>
        /// On success, changes are accepted before the list is marked retrieved. Any other outcome
        /// marks retrieval as failed, which makes BB reload the list on its next Default or
        /// Destination call.
        /// </summary>
        private void GZ(object userData, CKK task)
        {
            if (task.IB == AKK.Succeeded)
            {
                calendarList.AcceptChanges();
                int count = ((TVD)calendarList).GZ();

                calendarList.SyncState = RJK.SyncInfoRetrieved;
            }
            else
            {
                calendarList.SyncState = RJK.SyncInfoRetrievalFailed;
            }
        }

        /// <summary>
        /// Default and Destination reuse a retrieved list through an already-complete GMK, or else
        /// start the list's KB load. Source runs AB without refresh, and any other value throws.
        /// </summary>
        public MMK BB(ZMH type, BKK callback, object userData)
        {
            switch (type)
            {
                case ZMH.Default:
                case ZMH.Destination:
                    if (calendarList.SyncState == RJK.SyncInfoRetrieved)
                    {
                        return new GMK(true, callback, userData);
                    }
                    else
                    {
                        return calendarList.KB(callback, userData);
                    }
                case ZMH.Source:
                    return AB(false, callback, userData);
                default:
                    throw new ArgumentOutOfRangeException(XNF.I(4555));
            }
        }

        /// <summary>
        /// For every type except All, a false PC.I.AB selects an XBB task; a false PC.I.BB with a
        /// type other than Source selects an ABB task. The task is started before it is returned,
        /// and null means neither case applied.
        /// </summary>
        public MMK CB(ZMH type, BKK callback, object userData)
        {
            if (type != ZMH.All)
            {
                if (!context.PC.I.AB)
                {
                    XBB wifiSyncTask = new XBB(context.PC, callback, userData);
                    bool flag = wifiSyncTask.FB();
                    return wifiSyncTask;
                }

                if (!context.PC.I.BB && type != ZMH.Source)
                {
                    ABB restoreMediaTask = new ABB(context.PC, callback, userData);
                    restoreMediaTask.FB();
                    return restoreMediaTask;
                }
            }
            return null;
        }

        /// <summary>
        /// The explicit NKH member and the public LE below both return calendarList.
        /// </summary>
        PKH NKH.LE
        {
            get { return calendarList; }
        }

        public NCF LE
        {
            get { return calendarList; }
        }


        public CNF Context
        {
            get { return context; }
        }
        public MMK ME(BKK callback)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Handlers added to NE are discarded, so it never fires.
        /// </summary>
        public event SKH NE
        {
            add
            {
            }
            remove
            {
            }
        }

        public OKH IB
        {
            get { return OKH.None; }
        }

    }
}

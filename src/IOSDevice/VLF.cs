/*
 * Holds the persistent-ID entries as a plain List<CAI>. Loading is a named ITK job wrapping
 * LoadEntries, which Z starts at once and SLF's load runs as one step. Each load replaces the
 * contents with a single SMF entry kept in m_entry, sets ZGK.WT and increments the version that
 * SLF adds into its own SyncVersion. Creating entries through I() is not supported.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.MediaDB;
using WUL.Localization;
namespace IOSDevice
{
    /// <summary>
    /// persistentID목록을 담아둔다
    /// </summary>
    internal class VLF : System.Collections.Generic.List<CAI>, NZH,
                                                              VGK
    {
        private NYF m_iosMgr;
        private ZGK        m_State;
        private int        m_syncVersion;
        private SMF    m_entry;

        internal VLF(NYF iosMgr)
        {
            m_iosMgr = iosMgr;
        }
        

        public AGK Z(SyncCompletedHandler completedHandler, object state)
        {
            ITK job = CreateLoadJob(completedHandler, state);
            job.IB();
            return job;
        }
        internal ITK CreateLoadJob(SyncCompletedHandler completedHandler, object state)
        {
            return new ITK(VZF.I(10300),
                new USK(LoadEntries),
                null,
                completedHandler,
                state);
        }

        /// <summary>
        /// Always returns true and leaves exactly one item. Example: a second load still leaves one
        /// entry but moves SyncVersion from 1 to 2.
        /// </summary>
        private bool LoadEntries(ITK worker, object state)
        {
            base.Clear();
            SMF value = new SMF(0,
                                            VZF.I(10323),
                                            BJN.I(VZF.I(10334), VZF.I(10367)), 
                                            DAI.Museum);
            
            base.Add(value);
            m_entry = value;
            m_State = ZGK.WT;
            m_syncVersion++;
            return true;
        }

        // not support
        public CAI I()
        {
            throw new NotSupportedException();
        }
        public CAI I(string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Compares BE ignoring case in the current culture and returns the first match, or null.
        /// </summary>
        public CAI OD(string name)
        {
            foreach(CAI ker in this)
            {
                if(String.Compare(ker.BE,name, true)==0)
                {
                    return ker;
                }
            }
            return null;
        }


        public SMF NHB
        {
            get { return m_entry; }
        }


        public DHK BB
        {
            get { return DHK.DAAP; }
        }

        public ZGK SyncState
        {
            get
            {
                return m_State;
            }
        }
        internal void SetSyncState(ZGK finalResult)
        {
            m_State = finalResult;
        }

        /// <summary>
        /// Starts at 0 and changes only in LoadEntries, which adds 1 per load.
        /// </summary>
        public int SyncVersion
        {
            get
            {
                return m_syncVersion;
            }
        }

        public AHK CB
        {
            get { return AHK.V1; }
        }



        void NZH.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }
        CAI NZH.this[int index]
        {
            get { return base[index]; }
        }
    }
}

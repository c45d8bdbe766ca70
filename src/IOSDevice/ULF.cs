/*
 * Holds the RMF storage items of one SLF device. Z hands a JQF load job to the device, and on
 * completion XQ runs first to record ZGK.WT or ZGK.UT. TLF's completion handler also sets this
 * state through NHB(ZGK). AB and AF turn each changed storage into an OQF inside one RUK worker.
 * Storages are found by name, ignoring case, or by TB id.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.MediaDB;
using WUL.String;

namespace IOSDevice
{
    /// <summary>
    /// iOS용 스토리지 목록용 리스트
    /// </summary>
    internal class ULF : DataItemList<RMF, BAI>, MZH,
                                                              EHK, CHK, VGK, BHK, HWH
    {
        private SLF m_device;
        private NYF        m_iosMgr;
        private ZGK        m_State;

        internal ULF(SLF device)
        {
            m_device = device;
            // Read once from device.PS here and not refreshed afterwards.
            m_iosMgr = device.PS;
        }

        public AGK Z(SyncCompletedHandler completedHandler, object state)
        {
            // XQ comes first in the combined delegate, so the state is set before the caller's
            // handler runs.
            completedHandler = new SyncCompletedHandler(XQ) + completedHandler;
            ITK job = new JQF(m_device, completedHandler, state);
            m_device.OHB(job);
            return job;
        }

        private void XQ(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == IHK.I)
            {
                m_State = ZGK.WT;
                
            }
            else
            {
                m_State = ZGK.UT;
            }
        }

        public AGK AB(SyncCompletedHandler completedHandler, object state)
        {
            return AB(completedHandler, null, state);
        }
        public AGK AB(SyncCompletedHandler completedHandler, SyncItemCompletedHandler itemCompletedHandler, object state)
        {
            ITK job = AF(completedHandler, itemCompletedHandler, state);
            m_device.OHB(job);
            return job;
        }
        /// <summary>
        /// When nothing has changed, the worker is returned with no items.
        /// </summary>
        public ITK AF(SyncCompletedHandler completedHandler, SyncItemCompletedHandler itemCompletedHandler, object state)
        {
            RUK worker = new RUK(completedHandler, state);
            foreach (RMF rmf in base.GetChanges())
            {
                worker.VF(new OQF(rmf, itemCompletedHandler, state));
            }
            return worker;
        }


        /// <summary>
        /// Unlike TLF.I(), no TB is assigned here.
        /// </summary>
        public BAI I()
        {
            RMF storage = new RMF(m_device);
            this.Add(storage);
            return storage;
        }

        public BAI I(string name)
        {
            BAI st = this.I();
            st.BE = name;
            return st;
        }

        BAI MZH.OD(string name)
        {
            return OD(name);
        }
        /// <summary>
        /// 이름으로 스토리지 개체를 찾아 반환한다.
        /// </summary>
        public RMF OD(string name)
        {
            // string.Compare with ignoreCase compares in the current culture. The first match is
            // returned, or null.
            foreach (RMF storage in this)
            {
                if (string.Compare(storage.BE, name, true) == 0)
                {
                    return storage;
                }
            }
            return null;
        }

        BAI MZH.OD(int index)
        {
            return OD(index);
        }

        public RMF OD(int index)
        {
            foreach (RMF storage in this)
            {
                if (storage.TB == index)
                {
                    return storage;
                }
            }
            return null;
        }

        public SLF IGB
        {
            get { return m_device; }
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

        /// <summary>
        /// TLF.XQ calls this through the device's EH, so the storage state follows the collection
        /// load result.
        /// </summary>
        internal void NHB(ZGK finalResult)
        {
            m_State = finalResult;
        }


        public AHK CB
        {
            get { return AHK.V3; }
        }


        void MZH.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }
        BAI MZH.this[int index]
        {
            get { return base[index]; }
        }

        int VGK.SyncVersion
        {
            get { return base.SyncVersion; }
        }

    }
}

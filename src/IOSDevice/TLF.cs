/*
 * Holds the QMF collection items of one SLF device and routes their load and write jobs through
 * it. Z and NHB build an IQF load job whose completion first runs XQ. XQ records ZGK.WT or ZGK.UT
 * and copies that state to the device's ULF storage list. AB and AF turn each changed item into an
 * OQF inside one RUK worker, and AB hands that worker to the device. Lookups search items by name,
 * by value name or by TB id, and I() creates items with a random TB.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.MediaDB;
using WUL.Collections;
using WUL.String;
using WUL.Localization;


namespace IOSDevice
{
    /// <summary>
    /// 컬렉션 리스트
    /// </summary>
    internal class TLF : DataItemList<QMF, PZH>, LZH,
                                                              EHK, CHK, VGK, BHK, HWH
    {
        private SLF m_device;
        private NYF        m_iosMgr;
        internal ZGK        m_State;
        /// <summary>
        /// Static, so it holds the last id drawn by any TLF instance.
        /// </summary>
        static int m_nextID;

        internal TLF(SLF device, NYF iosMgr)
        {
            m_device = device;
            m_iosMgr = iosMgr;
        }


        public AGK Z(SyncCompletedHandler completedHandler, object state)
        {
            NBF job = NHB(completedHandler, state);
            m_device.OHB((ITK)job);
            return job;
        }
        public NBF NHB(SyncCompletedHandler completedHandler, object state)
        {
            completedHandler = new SyncCompletedHandler(XQ) + completedHandler;
            return new IQF(m_device, completedHandler, state);

        }
        /// <summary>
        /// Runs before the caller's handler because NHB places it first in the combined delegate.
        /// </summary>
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

            m_device.EH.NHB(m_State);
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
        /// When GetChanges yields nothing, the RUK worker is returned with no OQF items.
        /// </summary>
        public ITK AF(SyncCompletedHandler completedHandler, SyncItemCompletedHandler itemCompletedHandler, object state)
        {
            RUK worker = new RUK(completedHandler, state);
            foreach (QMF collections in base.GetChanges())
            {
                worker.VF(new OQF(collections, itemCompletedHandler, state));
            }
            return worker;
        }

        /// <summary>
        /// Scans backwards, so when several collections match, the last one in the list is
        /// returned. Returns null if none matches.
        /// </summary>
        public PZH CG(string iTKValueName)
        {
            for (int i = base.Count - 1; i >= 0; i--)
            {
                QMF collections = FCG.I(base[i]);
                foreach (IAI ir in collections.GH)
                {
                    if (BPK.CB(ir.WH, iTKValueName, false))
                    {
                        return collections;
                    }
                }
            }
            return null;
        }

        public PZH NHB(string name)
        {
            // IVF.I(name) picks the search. True compares each FH entry's WH with case-insensitive
            // invariant equality, and false tests GH entries with BPK.CB. Both scan from the first
            // item and return the first match.
            if (IVF.I(name))
            {
                for (int i = 0; i < base.Count; i++)
                {
                    QMF collections = FCG.I(base[i]);
                    foreach (IAI ir in collections.FH)
                    {
                        if (string.Equals(ir.WH, name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return collections;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < base.Count; i++)
                {
                    QMF collections = FCG.I(base[i]);
                    foreach (IAI ir in collections.GH)
                    {
                        if (BPK.CB(ir.WH, name, false))
                        {
                            return collections;
                        }
                    }
                }
            }
            return null;
        }


        PZH LZH.OD(int index)
        {
            return OD(index);
        }

        /// <summary>
        /// Matches on the TB id, not the list position. The first item with that id is returned, or
        /// null if none has it.
        /// </summary>
        public QMF OD(int index)
        {
            foreach (QMF collections in this)
            {
                if (collections.TB == index)
                {
                    return collections;
                }
            }
            return null;
        }


        public PZH I()
        {
            QMF collection = new QMF(m_device);
            // A new Random seeded from a fresh Guid's hash supplies the id. The id is kept in the
            // static m_nextID and set as TB before the item is added.
            Random random = new Random(Guid.NewGuid().GetHashCode());
            m_nextID = random.Next();
            collection.TB = m_nextID;
            this.Add(collection);
            return collection;
        }


        /// <summary>
        /// A null or empty title, album or genre becomes ECG.I. Example: I(null, "X", "") sets OG
        /// and RG to ECG.I and QG to "X".
        /// </summary>
        public PZH I(string title, string album, string genre)
        {
            PZH collection = this.I();
            if (string.IsNullOrEmpty(title))
            {
                collection.OG = ECG.I;
            }
            else
            {
                collection.OG = title;
            }

            if (string.IsNullOrEmpty(album))
            {
                collection.QG = ECG.I;
            }
            else
            {
                collection.QG = album;
            }

            if (string.IsNullOrEmpty(genre))
            {
                collection.RG = ECG.I;
            }
            else
            {
                collection.RG = genre;
            }
            return collection;
        }


        public SLF IGB
        {
            get { return m_device; }
        }





        public DHK BB
        {
            get { return DHK.FileSystem; }
        }

        public ZGK SyncState
        {
            get
            {
                return m_State;
            }
        }

        internal void NHB(ZGK finalResult)
        {
            m_State = finalResult;
        }


        public AHK CB
        {
            get { return AHK.V3; }
        }



        void LZH.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }

        PZH LZH.this[int index]
        {
            get { return base[index]; }
        }

        int VGK.SyncVersion
        {
            get { return base.SyncVersion; }
        }

    }
}

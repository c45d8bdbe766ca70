/*
 * Implements a device sync manager that owns three lists and an item table. The lists are TLF
 * collections, ULF storages and VLF persistent-ID maps. Jobs pass through m_actionLock, which also
 * hands back the pending OQF and NBF items. OHB(ITK, object) writes those items inside one JBF
 * scope. Loading runs on m_asyncTaskManager: Z queues a job for NHB(ITK, bool, bool), which clears
 * the three lists under m_list.SyncRoot and refills them. m_State is set to ZGK.NT when a load
 * starts and then to ZGK.WT or ZGK.UT. YB uses it to skip a read-only reload that already ended in
 * WT.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.MediaDB;
using WUL.Localization;
using WUL.Threading.TaskManager;
using WUL.Collections;

namespace IOSDevice
{
    /// <summary>
    /// iOS용 동기화 매니저
    /// </summary>
    internal class SLF : FZH, IDisposable, FHK, NBI, PBI, DBI, VGK
    {
        private NYF    m_iosMgr;
        private TLF         m_list;
        private ULF         m_listStorages;
        private VLF         m_listPersistentIDMaps;
        private TMF         m_itemTable;
        /// <summary>
        /// Set to NT by Z and at load start, WT after a successful load or write, UT after a failed
        /// one.
        /// </summary>
        internal ZGK       m_State;
        private YUK         m_actionLock;  // 동기화 작업을 위한 락
        internal readonly HGK m_asyncTaskManager; // 컴포넌트 작업을 관리하는 TaskManager

        ~SLF()
        {
            Dispose(false);            
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_actionLock.Z();
                
            }
        }

        public bool WE
        {
            get { return m_actionLock.Z; }
        }

        public int XE
        {
            get { return 50; }
        }

        /// <summary>
        /// 동기화 시작 가능 유무
        /// </summary>
        public bool TE()
        {            
            int id = m_actionLock.Z();
            return true;
        }

        /// <summary>
        /// 동기화 취소
        /// </summary>
        public void UE()
        {
            m_actionLock.Z();
        }


        /// <summary>
        /// Generate-> 동기화 시작
        /// </summary>
        public AGK VE()
        {
            return VE(-1, null, WZF.I);
        }
        /// <summary>
        /// Generate-> 동기화 시작
        /// </summary>
        public AGK VE(int timeout, SyncCompletedHandler completedHandler, object state)
        {
            return m_actionLock.Z(timeout, completedHandler, state);      
        }

        internal void NHB(ITK job) 
        { 
            m_actionLock.Z(job); 
        }

        internal void OHB(ITK job)
        {
            m_actionLock.AB(job);
        }

        public AGK NHB(SyncCompletedHandler completedHandler, object state)
        {
            return m_actionLock.AB(completedHandler, state);
        }

        /// <summary>
        /// Pending items are written only when m_actionLock.BB is above zero. Otherwise the call
        /// reports success without opening a database scope.
        /// </summary>
        private bool NHB(ITK job, object state)
        {
            if (m_actionLock.BB > 0)
                return OHB(job, WZF.I);

            return true;
        }

        /// <summary>
        /// Fails without writing anything when the scope's BB() or the DB table's CB is false. All
        /// pending OQF items are packed into one MQF job run with weight 1, and then each pending
        /// NBF item runs on its own. Each job gets the open scope through VF. success is ANDed with
        /// every NBF result, so one failed item fails the write while later items still run.
        /// </summary>
        private bool OHB(ITK job, object state)
        {
            bool success = true;

            ICollection<OQF> syncJobItems = m_actionLock.Z<OQF>();
            ICollection<NBF> items = m_actionLock.Z<NBF>();
            
            using (JBF mdbScope = new JBF(m_iosMgr.VC))
            {
                if (mdbScope.BB())
                {
                    using (KBF tempTable = mdbScope.DB)
                    {
                        if (tempTable.CB)
                        {
                            //
                            // 내부 작업 설정..
                            //
                            if (syncJobItems.Count > 0)
                            {
                                MQF kmg = NHB(syncJobItems);
                                ((NBF)kmg).VF = mdbScope;
                                success = job.UE(kmg, 1);
                            }


                            foreach (NBF sr in items)
                            {
                                sr.VF = mdbScope;
                                success &= job.UE(sr);
                            }
                        }// if(tempTable.CB)
                        else
                        {
                            success = false;
                        }
                    }// using( KBF tempTable = mdbScope.DB)
                }//if( mdbScope.BB() )
                else
                {
                    success = false;
                }
            }// using( JBF mdbScope = new JBF(m_iosMgr.VC ))

            return success;
        }
 
        private MQF NHB(ICollection<OQF> ops)
        {
            MQF kmg =  new MQF(this, null, WZF.I);
            
            kmg.VF(ops);
            
            return kmg;
        }

        /// <summary>
        /// Runs partToDo with an AGK built for totallySync. If that AGK's RB is set afterwards
        /// while partToDo.RB is not, partToDo runs again with YGK.None, and only that second result
        /// is returned.
        /// </summary>
        public bool NHB(KGK partToDo, YGK totallySync, double progressPercent)
        {
            AGK e = YPK.I(this, totallySync, null, WZF.I);
            bool success = partToDo.UE(e, progressPercent);

            if (e.RB && !partToDo.RB)
            {
                e = YPK.I(this, YGK.None, null, WZF.I);
                success = partToDo.UE(e, progressPercent);
            }
            return success;
        }

        /// <summary>
        /// m_State is set to NT before the job is built, so SyncState reads NT until the load's
        /// outcome is recorded.
        /// </summary>
        public AGK Z(SyncCompletedHandler completedHandler, object state)
        {
            this.m_State = ZGK.NT;
            ITK job = NHB(false, false, completedHandler, state);
            job.IB();
            return job;
        }

        /// <summary>
        /// Wraps NHB(ITK, bool, bool) in a named ITK job, passes it to m_asyncTaskManager.I and
        /// returns it to the caller.
        /// </summary>
        public ITK NHB(bool forced, bool readOnly, SyncCompletedHandler completedHandler, object state)
        {
            ITK job = ITK.VF<bool, bool>(VZF.I(10271), new IUK<bool, bool>(NHB), forced, readOnly, completedHandler, state);
            m_asyncTaskManager.I(job);
            return job;
        }

        /// <summary>
        /// 가져오기 작업
        /// </summary>
        private bool NHB(ITK worker, bool forced, bool readOnly)
        {
            // The three lists are cleared and refilled while holding the m_list.SyncRoot monitor.
            // The finally block releases the monitor even if a step throws.
            m_State = ZGK.NT;
            // 가져오기 전에 비우기... 기존 정보 삭제
            object sync = m_list.SyncRoot;

            System.Threading.Monitor.Enter(sync);
            try 
            {
                m_listPersistentIDMaps.Clear();
                m_listStorages.ListClear();
                m_list.ListClear();

                bool success = false;

                // media ID 목록만듬
                bool mapsLoaded = worker.UE(m_listPersistentIDMaps.CreateLoadJob(null, WZF.I), string.Empty, NHK.NT, 0.05);

                // The maps load and the collection job each run with weight 0.05, and the CNF step
                // gets worker.XF as its weight.
                NBF collectionJob = m_list.NHB(null, WZF.I);
                success = worker.UE(collectionJob, 0.05);

                ZMF saveToDatafile = ZMF.I;
                CNF sync_list = new CNF(this, forced, readOnly, saveToDatafile);

                bool reloador = worker.UE(sync_list, worker.XF);
                success &= reloador;

                // State becomes WT only when both the collection job and CNF succeed, and only
                // then is FTB.NHB called on m_list. Example: the collection job succeeds and CNF
                // fails, so the state is UT and false is returned.
                if (success && reloador)
                {
                    m_State = ZGK.WT;
                    ((FTB)m_list).NHB();
                }
                else
                {
                    m_State = ZGK.UT;
                }
                return success;
            }
            finally
            {
                System.Threading.Monitor.Exit(sync);
            }
        }

        public AGK XB(SyncCompletedHandler completedHandler, object state)
        {
            // EX comes first in the combined delegate, so the device state is updated before the
            // caller's handler runs.
            completedHandler = new SyncCompletedHandler(this.EX) + completedHandler;
            ITK job = new NQF(this, completedHandler, state);
            OHB(job);
            return job;
        }

        private void EX(object sender, SyncCompletedEventArgs e)
        {
            // On IHK.I the collection and storage lists are emptied and the state becomes WT. Any
            // other result sets UT and leaves the lists as they are.
            if (e.Result == IHK.I)
            {
                m_list.ListClear();
                m_listStorages.ListClear();
                m_State = ZGK.WT;
            }
            else
            {
                m_State = ZGK.UT;
            }
        }
        public AGK HCB(QBI relocation, SyncCompletedHandler completedHandler, object state)
        {
            // Returns null when relocation is QBI.No or m_iosMgr.VC.I.AB is true. Otherwise it
            // returns the CPF job after IB(), whatever IB() returned.
            if (relocation != QBI.No)
            {
                if (m_iosMgr.VC.I.AB == false)
                {
                    CPF job = new CPF(m_iosMgr, completedHandler, state);
                    bool success = job.IB();
                    return job;
                }
            }
            return null;
        }
        public AGK YB(OBI syncOption, SyncCompletedHandler completedHandler, object state)
        {
            // Default completes at once with a TTK built with true. ReadOnly does the same when
            // the last load ended in WT, and otherwise starts a load through Z. Sync writes
            // changes through XB, and any other value throws.
            switch (syncOption)
            {
                case OBI.Default:
                    return new TTK(true, completedHandler, state);

                case OBI.ReadOnly:
                    if (m_State == ZGK.WT)
                    {
                        return new TTK(true, completedHandler, state);
                    }
                    return Z(completedHandler, state);

                case OBI.Sync:
                    return XB(completedHandler, state);
            }
            throw new ArgumentOutOfRangeException(VZF.I(4948));
        }

        public AGK ZB(OBI syncOption, SyncCompletedHandler completedHandler, object state)
        {
            // Uses the same CPF condition as HCB but keyed on OBI.ReadOnly. Every other option, or
            // AB being true, returns null.
            if (syncOption == OBI.ReadOnly)
            {
                if (m_iosMgr.VC.I.AB == false)
                {
                    CPF job = new CPF(m_iosMgr, completedHandler, state);
                    job.IB();
                    return job;
                }
            }
            return null;
        }



        public NYF PS
        {
            get
            {
                return this.m_iosMgr;
            }
        }


        public ZGK SyncState
        {
            get
            {
                return m_State;
            }
        }

        /// <summary>
        /// 동기화 버전 (동기화 시간과 조건에 의해 결정된다)
        /// </summary>
        public int SyncVersion
        {
            get
            {
                // unchecked lets the sum wrap instead of throwing. Example: versions 3, 5 and 1
                // give 9, and a change in any of the three lists changes the total.
                return unchecked(m_listStorages.SyncVersion + m_list.SyncVersion + m_listPersistentIDMaps.SyncVersion);
            }
        }


        /// <summary>
        /// 읽기 데이터 종류
        /// </summary>
        public AHK CB
        {
            get { return AHK.V3; }
        }



        public OZH XF
        {
            get
            {
                return OZH.V1 | OZH.V32 | OZH.V64 | OZH.V128; 
            }
        }



        public VLF YT
        {
            get { return this.m_listPersistentIDMaps; }
        }

        /// <summary>
        /// Each explicit interface member returns the same object as the matching typed public
        /// property.
        /// </summary>
        NZH FZH.YT
        {
            get { return this.m_listPersistentIDMaps; }
        }



        public ULF EH
        {
            get { return this.m_listStorages; }
        }

        MZH FZH.EH
        {
            get { return this.m_listStorages; }
        }


        public TLF KQ
        {
            get { return this.m_list; }
        }

        LZH FZH.KQ
        {
            get { return this.m_list; }
        }

        public TMF ZT
        {
            get { return m_itemTable; } 
        }

        HZH FZH.ZT
        {
            get { return this.m_itemTable; }            
        }

    }
}

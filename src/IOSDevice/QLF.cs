/*
 * Runs a sync step against one path on the host, built from HVF.I, the device value
 * m_syncMgr.PS.VC.I and fixed name parts. The last part depends on whether the Major value of
 * iosInfo.I.I is 8 or more. I(state) calls HandleSync(iosInfo), which wraps the work in a ZNK
 * scope. The inner HandleSync opens the path through VSB.EB, hands the folder to each NLF manager
 * in turn and then calls XF. The scope ends with AB() on success, or with ZGK.UT on the sync
 * manager and Z() on failure. RestoreDBInfo gathers LSF copy entries and runs them as one KSF
 * task.
 */
using System;
using WUL.Localization;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.MediaDB;
using WUL.Threading.TaskManager;
using WUL.Data;
using System.Collections.Generic;
using WUL.DebugLog;
using WUL.Forlang;
using WUL.Utilities;
using WUL.Resources;
using WUL.Xml;

using IOSConnection;

namespace IOSDevice
{
    internal partial class QLF : ITK
    {
        /// <summary>
        /// Relative paths one level up under Library/CallHistoryDB: the store, a temp store, the
        /// -shm and -wal companions of each, and an info plist.
        /// </summary>
        const string kParentDirectory                       = @"/../";
        const string kCallHistoryDBFile                     = @"/../Library/CallHistoryDB/CallHistory.storedata";
        const string kCallHistoryDBFileSHM                  = @"/../Library/CallHistoryDB/CallHistory.storedata-shm";
        const string kCallHistoryDBFileWAL                  = @"/../Library/CallHistoryDB/CallHistory.storedata-wal";
        const string kCallHistoryTempDBFile                 = @"/../Library/CallHistoryDB/CallHistoryTemp.storedata";
        const string kCallHistoryTempDBFileSHM              = @"/../Library/CallHistoryDB/CallHistoryTemp.storedata-shm";
        const string kCallHistoryTempDBFileWAL              = @"/../Library/CallHistoryDB/CallHistoryTemp.storedata-wal";
        const string kCallHistoryInfoPlistFile              = @"/../Library/CallHistoryDB/com.apple.callhistory.databaseInfo.plist";

        /// <summary>
        /// The same store and companion files under the wireless domain, two levels up.
        /// </summary>
        const string kIosWirelessDomain                     = @"/../../wireless/";
        const string kCallHistoryDBFileIos7                 = @"/../../wireless/Library/CallHistory/call_history.db";
        const string kCallHistoryDBFileSHMIos7              = @"/../../wireless/Library/CallHistory/call_history.db-shm";
        const string kCallHistoryDBFileWALIos7              = @"/../../wireless/Library/CallHistory/call_history.db-wal";

        private ILF m_syncMgr;
        private ICollection<NLF> m_managers;

        // Constructor
        public QLF(ILF syncMgr, ICollection<NLF> managers, SyncCompletedHandler completedHandler, object state)
            : base(completedHandler, state)
        {
            m_syncMgr       = syncMgr;
           m_managers       = managers;
        }

        /// <summary>
        /// Returns false both when the inner sync fails and when it throws. A throw leaves success
        /// false, so the finally block takes the failure branch before the exception propagates.
        /// </summary>
        private bool HandleSync(XYE iosInfo)
        {
            bool        success = false;

            string      IosWirelessSourceDir = ZOK.I(HVF.I, m_syncMgr.PS.VC.I, VZF.I(5221));
            
            string      domain = ZOK.I(IosWirelessSourceDir, VZF.I(7459));
            string      sourceDir;

            // Example: Major 8 or 9 picks part 7482 and Major 7 picks part 7525. RLF looks up
            // files under m_wocfe with the same 5221, 7459 and 7482/7525 parts.
            if (iosInfo.I.I.Major >= 8)
            {
                sourceDir = ZOK.I(domain, VZF.I(7482));
            }
            else
            {
                sourceDir = ZOK.I(domain, VZF.I(7525));
            }

            using (ZNK folder = new ZNK(sourceDir))
            {
                // AB() and Z() are only called when folder.I() returned true. Otherwise the scope
                // is disposed without either call, and the sync manager's state is left unchanged.
                bool aIsInsideTry = folder.I();
                try{
                    success = HandleSync(iosInfo, sourceDir);
                }
                finally
                {
                    if (aIsInsideTry)
                    {
                        if (success)
                        {
                            folder.AB();
                        }
                        else
                        {
                            m_syncMgr.GE.SyncState = ZGK.UT;
                            folder.Z();
                        }
                    }

                } // finally
            }


            return success;
        }

        private bool HandleSync(XYE iosInfo, string sourceDirectory)
        {
            bool success = true;

            using (TSB iosFolder = VSB.EB(iosInfo.I.I, sourceDirectory, true))
            {
                if (iosFolder.I)
                {
                    // One progress unit per manager plus one. Example: 3 managers give VF = 4, and
                    // the loop makes at most 3 ZF() calls.
                    base.VF = m_managers.Count + 1;

                    foreach (NLF mgr in m_managers)
                    {
                        // Breaking on base.RB keeps success as accumulated so far, so XF still
                        // runs if no manager that ran had failed.
                        if (base.RB) break; // out of foreach

                        bool bResult = mgr.HC(iosFolder);

                        success &= bResult;
                        base.ZF();
                    }
                }
                else
                {
                    success = false;
                }

                // DB() runs whether or not the folder opened or the managers succeeded, and it
                // runs before XF.
                iosFolder.DB();

                if (success)
                    success = XF(iosInfo, sourceDirectory);
            }
            
            return success;
        }

        /// <summary>
        /// sourceDirectory is used as a file path here. Its -shm and -wal names come from ZAG.I,
        /// and its parent directory holds the temp file added below.
        /// </summary>
        private bool RestoreDBInfo(XYE iosInfo, string sourceDirectory)
        {
            bool retVal = false;

            List<RXF> list = new List<RXF>();

            string shmFile = ZAG.I(sourceDirectory, VZF.I(5435));
            string walFile = ZAG.I(sourceDirectory, VZF.I(5444));

            // Major 8 or more gives six fixed entries, with each of the three files sent to two
            // destinations, plus an optional seventh. Below 8 gives three entries.
            if (iosInfo.I.I.Major >= 8)
            {
                //          source file,                copy dest,                          restore completed handler, state )
                list.Add(new LSF(sourceDirectory,   VZF.I(7556), null, WZF.I));
                list.Add(new LSF(shmFile,           VZF.I(7651), null, WZF.I));
                list.Add(new LSF(walFile,           VZF.I(7754), null, WZF.I));
                list.Add(new LSF(sourceDirectory,   VZF.I(7857), null, WZF.I));
                list.Add(new LSF(shmFile,           VZF.I(7960), null, WZF.I));
                list.Add(new LSF(walFile,           VZF.I(8071), null, WZF.I));

                // If preparing the temp file throws, the error is logged through VPK.Z and the
                // task still runs with the six fixed entries.
                try
                {
                    string callHistoryTempDBSourceFile = Path.Combine(Path.GetDirectoryName(sourceDirectory), VZF.I(8182));
                    VQK objEncImport = new VQK();

                    TQK nvc = objEncImport.I;
                    // Both keys get 7 here. RLF writes 13 into the same two keys when it creates
                    // the file with the same 8182 name.
                    nvc[VZF.I(8263)]  = 7;
                    nvc[VZF.I(8302)]  = 7;
                    
                    objEncImport.I(callHistoryTempDBSourceFile, XQK.ToProtected);
                    
                    list.Add(new LSF(callHistoryTempDBSourceFile,    VZF.I(8341), null, WZF.I));
                }
                catch(Exception convertEx)
                {
                    VPK.Z(VZF.I(8475), convertEx);
                }
            }
            else
            {
                list.Add(new LSF(sourceDirectory,   VZF.I(8554), null, WZF.I));
                list.Add(new LSF(shmFile,           VZF.I(8657), null, WZF.I));
                list.Add(new LSF(walFile,           VZF.I(8768), null, WZF.I));
            }


            // When base.RB is set, no task is built and retVal stays false, but base.ZF() below is
            // still called.
            if (!base.RB)
            {
                KSF task = new KSF(iosInfo, list, null, WZF.I);
                task.IB();

                retVal = base.VE(task);

                if (retVal)
                {
                    m_syncMgr.PS.YB.GB(this, true);
                }
            }
            

            base.ZF();

            return retVal;
        }


        /// <summary>
        /// base.I(state) is only reached when HandleSync succeeds, because &amp;&amp;
        /// short-circuits.
        /// </summary>
        protected override bool I(object state)
        {
            bool success = false;
            NYF      iosMgr = m_syncMgr.PS;
            XYE iosInfo = iosMgr.VC;

            success = HandleSync(iosInfo);

            return success && base.I(state);
        }

    }
}

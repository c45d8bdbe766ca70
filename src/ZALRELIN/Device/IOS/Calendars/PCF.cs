/*
 * PCF is the base for database steps that SCF runs against an opened VZE. QCF writes one MCF
 * through database.BB, RCF calls database.CB, and each stores its success in base.UF. SCF opens
 * the cached database inside a WSK guard and runs each step in turn. It then uploads the database
 * files and a generated plist through SHF, and finally runs the device-side calls on context.AC,
 * always ending with IC(true).
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device.IOS.Calendars
{
    abstract class PCF : HWD
    {
        public abstract bool HC(VZE database);

        public PCF(XVD item, DKK callback, object userData)
            : base(null, null, null, userData, callback, item)
        {
        }
    }

    class QCF : PCF
    {
        public QCF(MCF item, DKK callback, object userData)
            : base(item, callback, userData)
        {
        }

        public override bool HC(VZE database)
        {
            MCF rto = UF;
            // Success means BB returned a positive count for this calendar, using the context's
            // NC.IZ.
            base.UF = database.BB(rto, rto.Manager.Context.NC.IZ) > 0;

            return base.UF;
        }

        public MCF UF
        {
            get { return ZPF.I(base.UF); }
        }
    }

    class RCF : PCF
    {
        LCF manager;

        public RCF(LCF manager, DKK callback, object userData)
            : base(null, callback, userData)
        {
            this.manager = manager;
        }

        public override bool HC(VZE database)
        {
            // Success means CB returned a positive count.
            base.UF = database.CB() > 0;

            return base.UF;
        }
    }

    class SCF : RLK
    {
        private const string RootPath = "/../";
        private const string CallHistoryPath = "/../Library/CallHistoryDB/CallHistory.storedata";
        private const string CallHistoryTempPath = "/../Library/CallHistoryDB/CallHistoryTemp.storedata";
        private const string CallHistoryInfoPath = "/../Library/CallHistoryDB/com.apple.callhistory.databaseInfo.plist";

        private LCF manager;
        private PCF[] tasks;
        public SCF(LCF manager, PCF[] tasks, BKK callback, object userData)
            : base(callback, userData)
        {
            this.manager = manager;
            this.tasks = tasks;
        }

        /// <summary>
        /// Below major version 8 it returns false without opening anything. The WSK result decides
        /// the cleanup: when it is true, success calls AB, while failure marks the list's SyncState
        /// as failed and calls Z. When it is false, neither runs.
        /// </summary>
        private bool UF(YEB context)
        {
            bool success = false;

            string dir = YTK.I(BKF.I, manager.Context.PC.I, XNF.I(4581));
            string cacheDir = YTK.I(dir, XNF.I(5169));


            string dbPath = null;
            if (context.I.I.Major >= 8)
            {
                dbPath = YTK.I(cacheDir, XNF.I(5192));
            }
            else
            {
                dbPath = YTK.I(cacheDir, XNF.I(5235));
                return false;
            }

            using (WSK dbCopy = new WSK(dbPath))
            {
                bool flag = dbCopy.I();
                try
                {
                    success = UF(context, dbPath);
                }
                finally
                {
                    if (flag)
                    {
                        if (success)
                        {
                            dbCopy.AB();
                        } 
                        else
                        {
                            manager.LE.SyncState = RJK.SyncInfoRetrievalFailed;
                            flag = dbCopy.Z();
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Result starts true and is OR-ed with each step, so a failing step does not make it
        /// false; only a database that fails to open does. Setting progress to tasks.Length + 1
        /// matches one YF per step plus the YF in VF, and QB ends the loop early.
        /// </summary>
        private bool UF(YEB context, string databasePath)
        {
            bool result = true;
            using (VZE database = XZE.EB(context.I.I, databasePath))
            {
                if (database.I)
                {
                    base.UF = tasks.Length + 1;
                    foreach (PCF task in tasks)
                    {
                        if (QB)
                        {
                            break;
                        }
                        bool success = task.HC(database);
                        result |= success;
                        base.YF();
                    }
                }
                else
                {
                    result = false;
                }

                // DB is called whether or not the database opened, before it is disposed.
                database.DB();
            }

            // The upload runs only if the database could be opened, and its result then decides the return value.
            result = result && VF(context, databasePath);

            return result;
        }

        /// <summary>
        /// Uploads the database file under two names, plus a plist written beside it with both keys
        /// set to 7. If writing the plist fails, the error is logged and the upload goes ahead
        /// without it. When QB is set nothing is uploaded and false is returned, but YF still runs.
        /// </summary>
        private bool VF(YEB context, string info)
        {
            bool success = false;
            List<IMF> items = new List<IMF>();
            items.Add(new THF(info, XNF.I(5266), null, DOF.I));
            items.Add(new THF(info, XNF.I(5361), null, DOF.I));

            try
            {
                string dbFile2 = Path.Combine(Path.GetDirectoryName(info), XNF.I(5464));

                JLJ plist = new JLJ();
                ILJ dict = plist.I;
                dict[XNF.I(5545)] = 7;
                dict[XNF.I(5584)] = 7;
                plist.I(dbFile2, LLJ.Xml);
                items.Add(new THF(dbFile2, XNF.I(5623), null, DOF.I));
            }
            catch (Exception ex)
            {
                OUK.Z(XNF.I(5757), ex);
            }


            if (!this.QB)
            {
                SHF task = new SHF(context, items.ToArray(), null, DOF.I);
                bool flag = task.FB();
                success = this.EE(task);
            }

            this.YF();

            return success;
        }

        protected override bool I(object userData)
        {
            bool success = false;

            CNF context = this.manager.Context;
            YEB driverManager = context.PC;

            // Device-side steps run only after a successful upload and only when QB is not set.
            success = UF(driverManager);
            if (success)
            {
                if (!QB)
                {
                    ((SYD)context.AC).HC(TYD.All);
                    try
                    {
                        // The UB result replaces success only when the ZB task succeeds. If ZB
                        // fails, success keeps the upload's true value, and IC(true) runs in every
                        // case.
                        LC(base.UF, XNF.I(5836));
                        MMK deviceTask = context.AC.ZB(GZD.PossessionToComputer, null, DOF.I);
                        if (this.KE(deviceTask))
                        {
                            success = this.KE(context.AC.UB(CZD.SkipExistFile, System.IntPtr.Zero, NZD.CreateNonExistFile, null, DOF.I));
                            LC(base.UF, XNF.I(5849));
                        }
                    }
                    finally
                    {
                        bool flag = ((SYD)context.AC).IC(true);
                    }
                }
            }

            return success && base.I(userData);
        }
    }
}

/*
 * Recovers deleted Viber calls by scanning the WAL file under rootPath and adding any call not
 * already in the ViberCallLogList. OnWork holds the device's Viber resource lock during the scan,
 * logs and swallows any exception, and always returns true. AppRecover calls OnCallback for each
 * result, which checks for a duplicate with Find, wraps new calls in a ViberCallItem, and forwards
 * the scan percentage as progress.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Recovery;

namespace ZALRELIN.Device.IOS.Viber
{
    sealed class ViberDBCallRecoveryTask : AsyncTask
    {
        private ViberCallLogList owner;
        private string rootPath;
        public ViberDBCallRecoveryTask(ViberCallLogList owner, string rootPath)
        {
            this.owner = owner;
            this.rootPath = rootPath;
        }

        protected override bool OnWork(object workUserState)
        {
            AMDevice baseDevice = owner.Owner.Device.BaseDevice;
            baseDevice.BeginLockRes(AMDeviceResKey.Viber);
            try
            {
                AppRecover.Scan<DRViberCall>(rootPath,
                    OnCallback,
                    AppRecover.ScanType.WalFile,
                    AppRecover.ScanDBType.ViberCallLog);
            }
            catch (System.Exception exp)
            {
                ZALRELIN.Common.Loger.Error("Load deleted msg error:", exp);
            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.Viber);
            }
            return true;
        }

        /// <summary>
        /// A call matches an existing item only when number, time and duration are all equal;
        /// duration is given in seconds, so 90 becomes 1 minute 30 seconds. A call without a
        /// contact never matches, so it is always added.
        /// </summary>
        unsafe bool Find(DRViberCall call)
        {
            if (call.Contact != null)
            {
                string number = call.Contact->Number;
                DateTime time = call.Date;
                TimeSpan duration = TimeSpan.FromSeconds(call.Duration);

                foreach (ViberCallItem item in owner)
                {
                    if (item.Number == number && item.Time == time && item.Duration == duration)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        void OnCallback(DRViberCall call, int percent)
        {
            if (call != null)
            {
                if (!Find(call))
                {
                    BaseViberCallLog callLog = new BaseViberCallLog();
                    call.Fill(callLog);
                    ViberCallItem vci = new ViberCallItem(owner.Owner, callLog);

                    owner.ListAdd(vci);
                    vci.AcceptChanges();
                }
            }
            OnProgress(percent);
        }
    }
}

/*
 * Scans the folder that holds the voicemail database for lost records and adds them to the owner's
 * voicemail list. OnWork locks the device's voicemail resource for the whole scan and releases it
 * in finally. Scan errors are logged, not rethrown, so the task reports success either way. Each
 * scanned record arrives in OnScanItem, which also passes the scan percentage on as progress.
 */
using System;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Recovery;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.VoiceMail
{
    /// <summary>
    /// Recover deleted voicemails from the voicemail database.
    /// </summary>
    sealed class VoicemailDBRecoveryTask : AsyncTask
    {
        // Methods
        public VoicemailDBRecoveryTask(VoicemailManager owner, string dbPath)
        {
            this.owner = owner;
            this.dbPath = dbPath;
        }

        protected override bool OnWork(object workUserState)
        {
            AMDevice baseDevice = this.owner.Device.BaseDevice;
            baseDevice.BeginLockRes(AMDeviceResKey.VoicemailSound);
            try
            {
                IOSDBRecover.Scan<DRVoicemail>(Path.GetDirectoryName(this.dbPath), new IOSDBRecover.ScanItemCallBack<DRVoicemail>(this.OnScanItem), IOSDBRecover.ScanType.Lost, IOSDBRecover.ScanDBType.VoiceMail);
            }
            catch (Exception ex)
            {
                Loger.Error("Load deleted voicemail error:", ex);
            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.VoicemailSound);
            }
            return true;
        }

        void OnScanItem(DRVoicemail item, int percent)
        {
            // A record is added when the scanner marks it deleted or when no voicemail with its
            // row id is already listed, so live records already loaded are not listed twice.
            if (item != null
                && (item.Deleted == true || this.owner.Voicemails.FindById(item.RowId) == null))
            {
                IOSVoicemailRecord dataItem = new IOSVoicemailRecord();
                item.Fill(dataItem);
                Voicemail voicemail = new Voicemail(this.owner, dataItem);
                this.owner.Voicemails.ListAdd(voicemail);
                voicemail.AcceptChanges();
            }
            // Progress is reported for every callback, including null and skipped records.
            this.OnProgress(percent);
        }

        // Fields
        private string dbPath;
        private VoicemailManager owner;
    }
}

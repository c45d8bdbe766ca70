/*
 * Gates a restore on device state. For SMS content on iOS 11.4 or later it raises a CloseSmsSync
 * step, then blocks while Find My iPhone is on, and optionally runs IOSBackupCheckLoadTask.
 */
using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Protocols {
    class IOSRestoreCheckSaveTask : AsyncTask {
        IOSDevice device;
        bool checkLoad;
        CustomContentTypes contentType;
        /// <summary>
        /// Static, so it is shared by all instances: a root task started after the last prompt
        /// triggers the SMS step again, while later tasks in the same root run skip it.
        /// </summary>
        static DateTime lastCloseSmsSyncTime;

        public IOSRestoreCheckSaveTask(IOSDevice device, SyncCompletedHandler completed, object userState)
            : this(device, false, completed, userState) {
        }

        public IOSRestoreCheckSaveTask(IOSDevice device, bool checkLoad, SyncCompletedHandler completed, object userState)
            : base(completed, userState) {
            this.device = device;
            this.checkLoad = checkLoad;
        }


        public IOSRestoreCheckSaveTask(IOSDevice device, bool checkLoad, CustomContentTypes contentType, SyncCompletedHandler completed, object userState)
            : base(completed, userState) {
            this.device = device;
            this.checkLoad = checkLoad;
            this.contentType = contentType;
        }

        protected override bool OnWork(object workUserState) {
            bool retValue = false;
            object stepUserState;
            AMDevice d = device.BaseDevice;

            if ((contentType & CustomContentTypes.Sms) == CustomContentTypes.Sms
                && d.Info.ProductVersion >= new Version(11, 4)
                && RootTaskStartTime > lastCloseSmsSyncTime) {
                lastCloseSmsSyncTime = DateTime.Now;
                OnStepChanging("CloseSmsSync", TaskStep.BeginExecute, string.Empty, false, out stepUserState);
            }

            while (!IsCancelled) {
                // The flag is re-read on each pass; a handler returning true means check again
                // after 250 ms, and false aborts the restore with false.
                if (d.Info.FindMyiPhone) {
                    if (OnStepChanging("FindMyiPhone", TaskStep.BeginExecute, string.Empty, false, out stepUserState)) {
                        Sleep(250);
                        continue;
                    } else {
                        return false;
                    }
                } else {
                    retValue = true;
                    break;
                }
            } // while (!IsCancelled)

            // The backup check runs only once Find My iPhone is off, and its result becomes this
            // task's result.
            if (retValue && checkLoad) {
                retValue = this.ExecuteTask(new IOSBackupCheckLoadTask(device, null, null));
            }
            return retValue;
        }
    }
}

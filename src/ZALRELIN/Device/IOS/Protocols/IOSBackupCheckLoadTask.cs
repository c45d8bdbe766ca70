/*
 * Checks whether the device will encrypt its backups and, if so, runs password tasks until one
 * succeeds. Each instance enqueues itself at construction on a scheduler shared by all instances.
 * OnWork first tries a clear with an empty password and no user interaction. Otherwise it raises
 * the BackupWillEncrypt step so a handler can supply a password or ask for a clear, repeating
 * until success, cancellation or the handler declining. A clear that reboots the device waits in
 * WaitReboot for reconnection.
 */
using System;

using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Protocols {
    /// <summary>
    /// 备份挂载
    /// 检测有密码，且被解密，并挂载
    /// </summary>
    class IOSBackupCheckLoadTask : AsyncTask {
        static SingleAsyncTaskScheduler scheduler = new SingleAsyncTaskScheduler();
        IOSDevice device;

        /// <summary>
        /// 备份挂载
        /// 检测有密码，且被解密，并挂载
        /// </summary>
        /// <param name="device">设备</param>
        /// <param name="completed">同步完成函数</param>
        /// <param name="userState">用户状态数据</param>
        public IOSBackupCheckLoadTask(IOSDevice device, SyncCompletedHandler completed, object userState)
            : base (completed, userState) {
                this.device = device;

                scheduler.Add(this);
        }

        const string backupStepName = "BackupWillEncrypt";

        /// <summary>
        /// 异步工作
        /// </summary>
        /// <param name="workUserState">工作用户数据</param>
        /// <returns>成功返回true，否则返回false</returns>
        protected override bool OnWork(object workUserState) {
            bool bRet = false;

            AMDevice d = device.BaseDevice;
            bool userCancel = false;
            bool encrypted = d.Info.BackupWillEncrypt;

            #region 先无用户交互清除秘密
            if (encrypted) {
                do {
                    BackupCheckPasswordTask t = new BackupCheckPasswordTask(d, "checkclearpassword", string.Empty, null, null);
                    // Success means the silent attempt worked, and the task ends with true.
                    bRet = base.ExecuteTask(t, 0.0);
                    if (!bRet) {
                        // These codes go on to the interactive loop; 208 repeats the silent
                        // attempt until cancelled, and any other code also leaves it.
                        if (t.ErrorCode == 207
                            || t.ErrorCode == 22
                            || t.ErrorCode == 1
                            || t.ErrorCode == 207
                            ) {
                            encrypted = true;
                            break;
                        } else if (t.ErrorCode != 208) {
                            break;
                        }
                    } else {
                        return true;
                    }
                } while (!IsCancelled);
            }
            #endregion

            string retryReason = string.Empty;
            while (!IsCancelled) {
                if (encrypted) { // 开启了秘密
                    object savePassword;
                    // A false return means the user cancelled; savePassword holds the handler's
                    // answer, and retryReason tells it why it is being asked again.
                    userCancel = !OnStepChanging(backupStepName, TaskStep.BeginExecute, retryReason, false, out savePassword);
                    if (!userCancel && savePassword != null) {
                        string password;
                        // A non-empty string is tried as the password; an empty string or a
                        // non-string value selects the clear branch instead.
                        if (!string.IsNullOrEmpty(password = savePassword as string)) {
                            bRet = base.ExecuteTask(new BackupPasswordTask(d, password, string.Empty, null, null), 0.0);
                            if (bRet) {
                                retryReason = string.Empty;
                                break;
                            } else {
                                // A wrong password keeps the loop going, and the next prompt
                                // carries this reason.
                                retryReason = "password error";
                                Loger.WriteLine("Backup password is error", LogLevel.Error);
                            }
                        } else {
                            ((IDeviceConnectionEventsPreventing)device.Connection).BeginPreventEvents(PreventingEvents.ConnectStatusChanged | PreventingEvents.SyncStatusChanged);
                            // Status events are suppressed around the clear, and the finally ends
                            // the suppression even if the clear throws.
                            try {
                                BackupClearPasswordTask t = new BackupClearPasswordTask(d, null, null);
                                bRet = base.ExecuteTask(t);
                                if (bRet) {
                                    // After a reboot the result is whether the device came back; a
                                    // failed clear falls through and prompts again.
                                    if (t.WasRebooted) {
                                        bRet = WaitReboot();
                                    }
                                    break;
                                }
                            }
                            finally {
                                ((IDeviceConnectionEventsPreventing)device.Connection).EndPreventEvents(true);
                            }
                        }
                    } else {
                        // A null answer without a cancel returns true with nothing cleared; a
                        // cancel sets error -5 and returns false.
                        if (userCancel) {
                            base.ErrorCode = -5;
                            this.ErrorText = "Backup Will Encrypted";
                        }
                        return !userCancel;
                    }
                } else {
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Announces the reboot step unless reboots are being prevented, waits 30 s, then waits for
        /// activation and connects, retrying every 3 s while CanContinue holds. The step is closed
        /// with Success or Error, and that outcome is returned.
        /// </summary>
        private bool WaitReboot() {
            bool isConnected = false;
            if (!((IDeviceConnectionRebootPreventing)device.Connection).IsPreventingReboot) {
                OnStepChanging("reboot", TaskStep.BeginExecute);
            }
            Sleep(30000);
            while (CanContinue) {
                IAsyncTask t = device.Connection.WaitReady(WaitReadyState.Activated, IntPtr.Zero, ConnectionOptions.None, null, null);
                if (ExecuteTask(t)) {
                    Sleep(1000);
                    isConnected = ExecuteTask(device.Connection.BeginConnect(DeviceConnectionToStatus.InActivated, IntPtr.Zero, ConnectionOptions.MutexLock, null, null));
                }
                if (isConnected || !CanContinue) {
                    break;
                }
                Sleep(3000);
            }
            this.OnStepChanged("reboot", TaskStep.BeginExecute, 0.0, 0, isConnected ? TaskCompletedStatus.Success : TaskCompletedStatus.Error);
            return isConnected;
        }
    }
}

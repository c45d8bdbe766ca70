using System;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Probes the backup password: the same ChangePassword request as BackupPasswordTask, sent to
    /// learn the device's answer. A refusal is an expected outcome, read from ErrorCode (e.g. a
    /// wrong old password), and is not logged as a failure.
    /// </summary>
    public class BackupCheckPasswordTask : BackupPasswordTask
    {
        public BackupCheckPasswordTask(AMDevice device, string oldPassword, string newPassword, SyncCompletedHandler completed, object userState)
            : base(device, oldPassword, newPassword, completed, userState)
        {
        }

        protected override void OnFailed()
        {
        }
    }
}

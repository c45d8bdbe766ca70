using System;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Turns backup encryption off without the old password: a ChangePassword request with
    /// neither password. The device either answers (ErrorCode 0: done) or drops the link to
    /// reboot and clear the password itself; then WasRebooted is set and the task succeeds, and
    /// the caller waits for the device to come back.
    /// </summary>
    public class BackupClearPasswordTask : BackupPasswordTask
    {
        public BackupClearPasswordTask(AMDevice device, SyncCompletedHandler completed, object userState)
            : base(device, string.Empty, string.Empty, completed, userState)
        {
        }

        /// <summary>
        /// Whether the device went away (to reboot) instead of answering the request.
        /// </summary>
        public bool WasRebooted { get; private set; }

        protected override bool OnWork(object workUserState)
        {
            WasRebooted = false;
            if (base.OnWork(workUserState))
            {
                return true;
            }
            if (LinkLost && !IsCancelled)
            {
                WasRebooted = true;
                return true;
            }
            return false;
        }
    }
}

using System;
using System.Collections;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Changes the password of the device's encrypted backups over mobilebackup2: a ChangePassword
    /// message with the old and the new password (an empty new password turns encryption off, an
    /// empty old one turns it on). The device answers with a DLMessageProcessMessage whose
    /// ErrorCode (0: done) becomes the task's ErrorCode; a wrong old password is refused with a
    /// non-zero code.
    /// </summary>
    public class BackupPasswordTask : AsyncTask
    {
        private readonly AMDevice device;
        private readonly string oldPassword;
        private readonly string newPassword;

        public BackupPasswordTask(AMDevice device, string oldPassword, string newPassword, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.oldPassword = oldPassword;
            this.newPassword = newPassword;
        }

        public AMDevice Device
        {
            get { return device; }
        }

        /// <summary>
        /// Set when the device dropped the link after taking the request, before it answered.
        /// </summary>
        protected bool LinkLost { get; private set; }

        protected override bool OnWork(object workUserState)
        {
            LinkLost = false;
            using (BackupService service = new BackupService(device))
            {
                if (!service.Start())
                {
                    ErrorText = "Start backup service failed";
                    return false;
                }
                if (!service.StartChangePassword(oldPassword, newPassword))
                {
                    ErrorText = "Send change password request failed";
                    return false;
                }
                bool success = ReceiveResult(service);
                if (!success)
                {
                    OnFailed();
                }
                return success;
            }
        }

        /// <summary>
        /// Logs the refusal; a task that only probes the device's answer logs nothing.
        /// </summary>
        protected virtual void OnFailed()
        {
            Loger.WriteLine(string.Format("Change backup password failed: {0} {1}", ErrorCode, ErrorText), LogLevel.Error);
        }

        /// <summary>
        /// Waits for the device's DLMessageProcessMessage; other DeviceLink requests are answered
        /// as not supported.
        /// </summary>
        private bool ReceiveResult(BackupService service)
        {
            while (!IsCancelled)
            {
                NSPropertyList packet;
                if (!service.ReceiveBinaryPacket(out packet) || packet.ContectType != NSDataType.Array)
                {
                    LinkLost = true;
                    ErrorText = "Receive backup message failed";
                    return false;
                }
                ArrayList message = packet.ContentArray;
                string name = message.Count > 0 ? message[0] as string : null;
                switch (name)
                {
                    case "DLMessageProcessMessage":
                        NSDictionary result = message.Count > 1 ? message[1] as NSDictionary : null;
                        int errorCode = result == null ? -1 : Convert.ToInt32(result.TryGetValue<object>("ErrorCode", -1));
                        ErrorCode = errorCode;
                        ErrorText = result == null ? null : result.TryGetString("ErrorDescription");
                        return errorCode == 0;
                    case "DLMessageDisconnect":
                        LinkLost = true;
                        ErrorText = "Device disconnected";
                        return false;
                    default:
                        service.SendBinaryPacket(service.GetStatusResponse(-1, "Operation not supported", new NSDictionary()));
                        break;
                }
            }
            return false;
        }
    }
}

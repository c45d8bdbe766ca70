/*
 * Base class for the calendar database tasks. At construction it resolves, once, the local path of
 * the database copy, which sits under the default iOS backup folder in a subfolder named by the
 * device UDID.
 */
using System.IO;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    abstract class CalendarDBTask : AsyncTask
    {
        private const string CALENDARDB = "2041457d5fe04d39d0ab481178355df6781e6858";

        private CalendarManager owner;
        private string calendarDBPath;

        public CalendarDBTask(CalendarManager owner, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            calendarDBPath = GetLocalDBPath(this.owner.Device.BaseDevice);
        }

        public CalendarManager Owner
        {
            get { return owner; }
        }

        public static string GetLocalDBPath(AMDevice device)
        {
            // The device maps the CALENDARDB key to a relative backup path, and that path is then
            // combined after the UDID folder.
            string backupFolder = device.GetBackupFilePath(CalendarDBTask.CALENDARDB);
            return PathUtils.Combine(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, device.UDID), backupFolder);
        }

        public string CalendarDBPath
        {
            get { return calendarDBPath; }
        }

        public string CalendarDBParentPath
        {
            get
            {
                DirectoryInfo info = new DirectoryInfo(calendarDBPath);
                // DirectoryInfo is built on the file path only to get the full name of its parent
                // folder.
                return info.Parent.FullName;
            }
        }
    }
}

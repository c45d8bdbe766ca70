/*
 * Tells the base BackupHandler which backup files and device directories a wallpaper backup
 * involves, using two static tables and CompleteWhith.NeedFiles.
 */
using IDeviceIOS = ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Wallpapers
{
    class WallpaperBackupHandler : IDeviceIOS.BackupHandler
    {
        IDeviceIOS.AMDevice device;
        public WallpaperBackupHandler(IDeviceIOS.AMDevice device)
            : base(dbfiles, dbincludedirs, IDeviceIOS.BackupHandler.CompleteWhith.NeedFiles)
        {
            this.device = device;
        }
        /// <summary>
        /// Each key is a backup file identifier paired with a name string. How the pair is used is
        /// up to BackupHandler.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, string> dbfiles = new System.Collections.Generic.Dictionary<string, string>()
        {
            {"662bc19b13aecef58a7e855d0316e4cf61e2642b","662bc19b13aecef58a7e855d0316e4cf61e2642b"},
            {"22e3b6f23409a50b22b33df1881b50265ea10da3", "com22e3b6f23409a50b22b33df1881b50265ea10da3"},
            {"e779d740418fb576d2361bfbfa38dc20527c82df", "e779d740418fb576d2361bfbfa38dc20527c82df"},
            {"b97b0c3bc8a6bb221d0849b450fbd92b5d06a301", "b97b0c3bc8a6bb221d0849b450fbd92b5d06a301"},
            {"0c371b8c5e4b666e1f09053b29c3a2d434b2e2d9", "0c371b8c5e4b666e1f09053b29c3a2d434b2e2d9"},
            { "86736007d0166a18c646c567279b75093fc066fe", "86736007d0166a18c646c567279b75093fc066fe" },
        };
        /// <summary>
        /// One device directory is listed, paired with an empty string.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, string> dbincludedirs = new System.Collections.Generic.Dictionary<string, string>()
        {
            {"/var/mobile/Library/SpringBoard/", ""}
        };
    }
}

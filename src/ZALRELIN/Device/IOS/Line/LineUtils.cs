namespace ZALRELIN.Device.IOS.Line
{
    using System.IO;
    using ZALRELIN.Common;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Serialization;

    /// <summary>
    /// Helper methods about iOS Line app.
    /// </summary>
    static class LineUtils
    {
        /// <summary>
        /// 获取 Line 的数据库。
        /// </summary>
        /// <param name="device"></param>
        /// <param name="dbpath"></param>
        /// <param name="needCheckCreateDB"></param>
        /// <returns></returns>
        public static ILineDB GetLineDB(AMDevice device, string dbpath, bool needCheckCreateDB)
        {
            return new LineDB(dbpath, needCheckCreateDB);
        }

        /// <summary>
        /// 获取 Line 的数据库。
        /// </summary>
        /// <param name="dbpath"></param>
        /// <returns></returns>
        public static ILineDB GetLineDB(string dbpath)
        {
            return new LineDB(dbpath, true);
        }
        
        /// <summary>
        /// Finds the Line database in the backup through the account mid. dbPath and accountMid
        /// stay empty when the settings file is missing, does not parse, or has no "mid" entry.
        /// </summary>
        public static void InitLinePath(IOSDevice device, out string rootPath, out string dbPath, out string accountMid)
        {
            rootPath = device.BackupManager.GetBackupPath();

            accountMid = string.Empty;            
            dbPath = string.Empty;            

            // The mid value is stored in the backup file "57d414db0dcad3bdb4b651f0684b483343854064".
            // The content of the file is a nsdictionary object.
            // dictionary/mid = mid value.
            // Try to read the value and convert the dictionary stored in file to nsdictionary object.
            string nsdictionaryPath = device.BaseDevice.GetFullBackupFilePath(rootPath, "57d414db0dcad3bdb4b651f0684b483343854064");
            if (File.Exists(nsdictionaryPath))
            {
                NSDictionary dicBase = NSDictionary.FromFile(nsdictionaryPath);
                if (null != dicBase)
                {
                    accountMid = dicBase.TryGetString(@"mid");
                    if (!string.IsNullOrEmpty(accountMid))
                    {
                        // Line.sqlite path in device.
                        // ~/Library/Application Support/PrivateStore/P_<mid value>/Messages/Line.sqlite
                        // located in AppDomainGroup-group.com.linecorp.line
                        string devicePath = (UnixPath.Combine(@"Library/Application Support/PrivateStore", string.Format(@"P_{0}", accountMid), @"Messages", @"Line.sqlite"));
                        dbPath = PathUtils.Combine(rootPath, device.BackupManager.GetBackupFilePath(BackupService.GetBackupFileId(@"AppDomainGroup-group.com.linecorp.line", devicePath)));
                    }
                }
            }
        }
    }
}

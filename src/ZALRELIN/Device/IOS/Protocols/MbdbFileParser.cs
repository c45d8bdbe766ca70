using System.Text;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Rules of the backup index (Manifest.mbdb / Manifest.db) entries.
    /// </summary>
    public static class MbdbFileParser
    {
        /// <summary>
        /// The key (file id) of an entry: the lower-case SHA-1 of the UTF-8 text "domain-path",
        /// the same as BackupService.GetBackupFileId.
        /// </summary>
        public static string ComputeKey(string domain, string path)
        {
            return HashHelper.ComputeSHA1(domain + "-" + path, Encoding.UTF8, false);
        }
    }
}

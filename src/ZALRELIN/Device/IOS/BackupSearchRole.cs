using System;
using System.IO;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// One rule of a backup manifest search: the domain a record must be in and the file
    /// extensions (without the dot, any case) its path must end with; no extensions means any
    /// file.
    /// </summary>
    public class BackupSearchRole
    {
        private readonly string domain;
        private readonly BackupPathMatchType matchType;
        private readonly string[] extensions;

        public BackupSearchRole(string domain, BackupPathMatchType matchType, string[] extensions)
        {
            this.domain = domain ?? string.Empty;
            this.matchType = matchType;
            this.extensions = extensions ?? new string[0];
        }

        /// <summary>
        /// True when the record of this domain and path falls under the rule. Example: the role
        /// ("AppDomain-", Prefix, {"pdf"}) matches ("AppDomain-com.a.b", "Documents/x.PDF") and
        /// not ("HomeDomain", "x.pdf") nor ("AppDomain-com.a.b", "Documents/x.txt").
        /// </summary>
        public bool IsMatch(string domain, string relativePath)
        {
            if (domain == null || relativePath == null)
            {
                return false;
            }

            switch (matchType)
            {
                case BackupPathMatchType.Prefix:
                    if (!domain.StartsWith(this.domain, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }

            if (extensions.Length == 0)
            {
                return true;
            }

            string ext = UnixPath.GetExtensionWithoutDot(relativePath);
            foreach (string e in extensions)
            {
                if (string.Equals(e, ext, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The manifest of a backup (Manifest.db from iOS 10, Manifest.mbdb before): its records,
    /// searched by domain and path.
    /// </summary>
    public interface IBackupManifestDB : IDisposable
    {
        /// <summary>
        /// The records that match any of the roles.
        /// </summary>
        IEnumerable<MBFileRecord> SearchItems(params BackupSearchRole[] roles);
    }
}

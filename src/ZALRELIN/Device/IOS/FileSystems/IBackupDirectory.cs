using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.FileSystems
{
    /// <summary>
    /// A directory (domain) of a device backup with its files.
    /// </summary>
    internal interface IBackupDirectory
    {
        ChangeState State { get; }

        IList<IBackupFile> Files { get; }
    }
}

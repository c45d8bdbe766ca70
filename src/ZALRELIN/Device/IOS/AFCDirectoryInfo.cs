using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// A folder of the device's AFC file system.
    /// </summary>
    public class AFCDirectoryInfo : AFCFileSystemInfo, IDirectoryInfo
    {
        internal AFCDirectoryInfo(AFCFileService service, string path, NSDictionary info)
            : base(service, path, info)
        {
        }

        public void Delete(bool recursive)
        {
            Service.DeleteDirectory(FullName, recursive);
            Refresh();
        }
    }
}

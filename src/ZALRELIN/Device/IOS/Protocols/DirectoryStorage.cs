namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// A storage folder on the local disk.
    /// </summary>
    public class DirectoryStorage : MutableDirectoryInfo, IDirectoryInfoStorage
    {
        public DirectoryStorage(string path)
            : base(path)
        {
        }
    }
}

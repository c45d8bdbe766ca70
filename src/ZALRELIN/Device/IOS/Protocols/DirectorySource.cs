namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// A backup folder on the local disk.
    /// </summary>
    public class DirectorySource : MutableDirectoryInfo, IDirectoryInfoSource
    {
        public DirectorySource(string path)
            : base(path)
        {
        }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// A file that can be written and deleted.
    /// </summary>
    public interface IMutableFileInfo : IFileInfo, IMutableFileSystemInfo, IFileConsumer, IFileSystemInfoDeletion
    {
    }
}

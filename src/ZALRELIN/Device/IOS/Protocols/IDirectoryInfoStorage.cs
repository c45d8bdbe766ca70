namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// A storage folder that is also a directory on disk that can be checked and removed.
    /// </summary>
    public interface IDirectoryInfoStorage : IDirectoryStorage, IFileInfoExists
    {
    }
}

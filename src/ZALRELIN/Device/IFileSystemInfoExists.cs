namespace ZALRELIN.Device
{
    /// <summary>
    /// Tells whether a file or directory is present.
    /// </summary>
    public interface IFileSystemInfoExists
    {
        bool Exists { get; }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// The size of a file in bytes.
    /// </summary>
    public interface IFileSystemInfoLength
    {
        long Length { get; }
    }
}

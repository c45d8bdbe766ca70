namespace ZALRELIN.Device
{
    /// <summary>
    /// Something on disk that may or may not exist.
    /// </summary>
    public interface IFileInfoExists
    {
        bool Exists { get; }
    }
}

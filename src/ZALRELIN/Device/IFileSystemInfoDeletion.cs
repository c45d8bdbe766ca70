namespace ZALRELIN.Device
{
    /// <summary>
    /// A file that can be removed.
    /// </summary>
    public interface IFileSystemInfoDeletion
    {
        void Delete();
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Gives the files and directories under a directory by their relative names.
    /// </summary>
    public interface IDirectoryProvider
    {
        IFileInfo GetFile(string fileName);

        IDirectoryInfo GetDirectory(string directoryName);
    }
}

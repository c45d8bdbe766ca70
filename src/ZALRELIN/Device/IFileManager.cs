namespace ZALRELIN.Device
{
    /// <summary>
    /// Gives access to the device's files.
    /// </summary>
    public interface IFileManager
    {
    }
}

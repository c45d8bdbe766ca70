namespace ZALRELIN.Device
{
    /// <summary>
    /// The path rules of the device's file system.
    /// </summary>
    public interface IDevicePath
    {
        string Combine(string path1, string path2);

        char DirectorySeparatorChar { get; }
    }
}

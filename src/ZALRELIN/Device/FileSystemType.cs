namespace ZALRELIN.Device
{
    /// <summary>
    /// Kind of an entry of a file system listing (File, Directory, Link); Mobile names the device's
    /// file system when a listing is asked for.
    /// </summary>
    public enum FileSystemType
    {
        Unknown = 0,
        File,
        Directory,
        Link,
        Mobile,
    }
}

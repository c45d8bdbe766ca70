namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Type of an AFC path, from its "st_ifmt" value: S_IFREG is a file (Normal, also named File),
    /// S_IFDIR a directory.
    /// </summary>
    public enum AFCFileType
    {
        Unknown = 0,
        Normal = 1,
        File = Normal,
        Directory = 2,
    }
}

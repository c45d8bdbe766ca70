namespace ZALRELIN.Device
{
    /// <summary>
    /// A file left behind by an app that can be cleaned up.
    /// </summary>
    public interface IRubbishFileInfo
    {
        string FilePath { get; }
    }
}

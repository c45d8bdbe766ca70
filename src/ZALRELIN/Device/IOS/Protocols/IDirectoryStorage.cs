namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The folder backed-up files are copied into under the names the handlers choose.
    /// </summary>
    public interface IDirectoryStorage : IMutableDirectoryInfo
    {
    }
}

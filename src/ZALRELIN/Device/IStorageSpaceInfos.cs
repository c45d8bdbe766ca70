namespace ZALRELIN.Device
{
    /// <summary>
    /// The storages of the device; Load reads their sizes.
    /// </summary>
    public interface IStorageSpaceInfos : IMobileReadSync
    {
        IStorageSpaceInfo Memory { get; }

        IStorageSpaceInfo Card { get; }

        IStorageSpaceInfo ExternalCard { get; }
    }
}

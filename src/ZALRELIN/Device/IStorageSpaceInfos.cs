namespace ZALRELIN.Device
{
    /// <summary>
    /// The storage spaces of the device.
    /// </summary>
    public interface IStorageSpaceInfos
    {
        IStorageSpaceInfo Memory { get; }

        IStorageSpaceInfo Card { get; }

        IStorageSpaceInfo ExternalCard { get; }
    }
}

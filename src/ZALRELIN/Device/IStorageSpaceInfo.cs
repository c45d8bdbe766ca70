namespace ZALRELIN.Device
{
    /// <summary>
    /// The size and free space of one storage of the device, in bytes.
    /// </summary>
    public interface IStorageSpaceInfo
    {
        string Name { get; }

        long Total { get; }

        long Available { get; }

        StoreMedium StoreMedium { get; }

        /// <summary>
        /// The path of the storage's root on the device; empty when it has none to browse.
        /// </summary>
        string RootPath { get; }

        StorageMountState MountState { get; }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Whether a storage of the device can be used.
    /// </summary>
    public enum StorageMountState
    {
        Unmounted = 0,
        Mounted = 1,
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Where a file or a storage space lives: the phone's own disk, a card, an app's container, or
    /// a photo folder.
    /// </summary>
    public enum StoreMedium
    {
        Unknown = 0,
        Phone,
        Mobile,
        SystemDisk,
        FlashMemory,
        MemoryCard,
        SD,
        Composition,
        InternalStorage,
        App,
        AssetsDCIM,
        OtherDCIM,
    }
}

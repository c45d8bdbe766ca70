namespace ZALRELIN.Device
{
    /// <summary>
    /// A folder of the device's Notes app.
    /// </summary>
    public interface INoteFolder
    {
        int Id { get; }
        string Title { get; }
        INoteItemList Items { get; }
    }
}

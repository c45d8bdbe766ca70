namespace ZALRELIN.Device
{
    /// <summary>
    /// One entry of the device's third-party app list.
    /// </summary>
    public interface IAppListItem : IDataItem
    {
        /// <summary>
        /// The bundle identifier.
        /// </summary>
        string Id { get; }

        string Name { get; set; }

        string Version { get; }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// The documents an app keeps on the device.
    /// </summary>
    public interface IAppDocumentItem
    {
        /// <summary>
        /// The bundle identifier of the app.
        /// </summary>
        string AppId { get; }

        IAppDocumentFileList Documents { get; }

        void Delete();
    }
}

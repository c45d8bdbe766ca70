namespace ZALRELIN.Device
{
    /// <summary>
    /// A document file of an app on the device.
    /// </summary>
    public interface IAppDocumentFile
    {
        /// <summary>
        /// The path of the file within the app's documents.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// The app documents the file belongs to.
        /// </summary>
        IAppDocumentItem Owner { get; }
    }
}

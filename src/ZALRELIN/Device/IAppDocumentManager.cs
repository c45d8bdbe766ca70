namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the documents apps keep on the device.
    /// </summary>
    public interface IAppDocumentManager
    {
        IAppDocumentList Apps { get; }
    }
}

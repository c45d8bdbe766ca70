namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A text message of an iOS device, as its attachments see it.
    /// </summary>
    public interface IBaseIOSSmsItem : ISmsItem
    {
        IBaseIOSSmsThread Thread { get; }
    }
}

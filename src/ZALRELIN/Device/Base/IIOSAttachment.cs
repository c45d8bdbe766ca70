namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// An attachment with the guid it has in sms.db (copied when one attachment is assigned from another).
    /// </summary>
    public interface IIOSAttachment
    {
        string UID { get; }
    }
}

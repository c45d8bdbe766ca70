namespace ZALRELIN.Device
{
    /// <summary>
    /// A phone number taking part in a message thread.
    /// </summary>
    public interface IPhoneAddress
    {
    }
}

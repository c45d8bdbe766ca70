namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A text message thread with the guid of its chat.
    /// </summary>
    public interface ISmsThread2
    {
        string UID { get; }
    }
}

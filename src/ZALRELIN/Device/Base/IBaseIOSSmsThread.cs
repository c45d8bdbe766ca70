namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A text message thread of an iOS device, as its messages and the SMS databases see it; its
    /// id is set when the database gives the thread its row.
    /// </summary>
    public interface IBaseIOSSmsThread : ISmsThread, IMsgThread, IRWIntIdKeyDataItem
    {
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// A message of a chat or SMS thread.
    /// </summary>
    public interface IMsgItem
    {
        IAttachmentList Attachments { get; }
    }
}

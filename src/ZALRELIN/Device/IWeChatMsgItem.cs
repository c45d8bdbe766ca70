using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// WeChat message with the table it is stored in and its server id.
    /// </summary>
    public interface IWeChatMsgItem : IMsgItem2
    {
        int TableId { get; }
        long ServerId { get; }
    }
}

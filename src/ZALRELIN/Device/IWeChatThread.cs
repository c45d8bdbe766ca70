using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// WeChat conversation: chat id, head images of its members, snippet and unread count.
    /// </summary>
    public interface IWeChatThread : IMsgThread
    {
        string Id { get; }
        string[] HeadImage { get; }
        string Snippet { get; }
        int UnReadCount { get; }
    }
}

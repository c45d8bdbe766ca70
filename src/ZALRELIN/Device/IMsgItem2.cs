using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Chat message with its kind, notice kind and receiver.
    /// </summary>
    public interface IMsgItem2 : IMsgItem
    {
        MsgType MsgType { get; }
        MsgNoticeType NoticeType { get; }
        string ToNumber { get; }
        string ToName { get; }
    }
}

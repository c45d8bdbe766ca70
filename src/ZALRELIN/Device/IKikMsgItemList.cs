using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Messages of a Kik conversation.
    /// </summary>
    public interface IKikMsgItemList : IMsgItemList, IMobileList<IMsgItem>
    {
    }
}

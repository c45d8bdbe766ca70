using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Messages of a Viber conversation.
    /// </summary>
    public interface IViberMsgItemList : IMsgItemList, IMobileList<IMsgItem>
    {
        IViberMsgItem Find(int id);
    }
}

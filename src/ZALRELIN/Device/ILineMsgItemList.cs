using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Messages of a Line conversation.
    /// </summary>
    public interface ILineMsgItemList : IMsgItemList, IMobileList<IMsgItem>
    {
        ILineMsgItem Find(int id);
    }
}

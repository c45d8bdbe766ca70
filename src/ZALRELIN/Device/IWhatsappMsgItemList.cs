using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Messages of a WhatsApp conversation.
    /// </summary>
    public interface IWhatsappMsgItemList : IMsgItemList, IMobileList<IMsgItem>
    {
        IWhatsappMsgItem Find(int id);
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// WhatsApp message.
    /// </summary>
    public interface IWhatsappMsgItem : IMsgItem2
    {
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// WhatsApp conversations.
    /// </summary>
    public interface IWhatsappThreadList : IMsgThreadList, IMobileList<IMsgThread>
    {
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// WhatsApp conversation.
    /// </summary>
    public interface IWhatsappThread : IMsgThread
    {
    }
}

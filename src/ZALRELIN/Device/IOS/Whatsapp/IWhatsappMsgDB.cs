using System;

namespace ZALRELIN.Device.IOS.Whatsapp
{
    /// <summary>
    /// Writes changes of the WhatsApp threads, messages and attachments back to the message
    /// database. Each call returns the number of rows changed.
    /// </summary>
    internal interface IWhatsappMsgDB : IDisposable
    {
        int UpdateThread(WhatsappThread thread);
        int UpdateItem(WhatsappMsgItem item);
        int UpdateAttachment(WhatsappAttachment attachment);
        int ClearAll();
    }
}

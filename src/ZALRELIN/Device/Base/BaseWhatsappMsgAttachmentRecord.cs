using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// WhatsApp media item row (ZWAMEDIAITEM) of one message.
    /// </summary>
    public class BaseWhatsappMsgAttachmentRecord : BaseAttachmentRecord
    {
        public int msgid;
    }
}

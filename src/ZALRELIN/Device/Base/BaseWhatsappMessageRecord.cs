using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// WhatsApp message row (ZWAMESSAGE).
    /// </summary>
    public class BaseWhatsappMessageRecord : BaseMsgRecord
    {
        public int id;
    }
}

using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// WhatsApp chat session row (ZWACHATSESSION).
    /// </summary>
    public class BaseWhatsappMsgThreadRecord : BaseMsgThreadRecord
    {
        public int id;
        /// <summary>Jid of the partner or group.</summary>
        public string contactwhatsappid;
        /// <summary>Contact identifier of the partner in the address book.</summary>
        public string contactuid;
        public string chatName;
        public int lastmsgid;
    }
}

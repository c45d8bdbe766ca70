using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A WhatsApp chat session (a row of ZWACHATSESSION) with the messages <see cref="AppRecover"/>
    /// found for it.
    /// </summary>
    public class DRWhatsappChat
    {
        public DRWhatsappChat()
        {
            Messages = new List<DRWhatsappMessage>();
        }

        /// <summary>Z_PK of the chat session.</summary>
        public int ChatSessionID { get; internal set; }

        /// <summary>True when the chat session row is not in the table.</summary>
        public bool Deleted { get; internal set; }

        /// <summary>Jid of the partner or group.</summary>
        internal string ContactJid { get; set; }

        internal string PartnerName { get; set; }

        /// <summary>Contact identifier of the partner in the address book.</summary>
        internal string ContactIdentifier { get; set; }

        /// <summary>ZLASTMESSAGEDATE; DateTime.MinValue when the row does not give it.</summary>
        internal DateTime Date { get; set; }

        internal int LastMessageID { get; set; }

        internal string Snippet { get; set; }

        public List<DRWhatsappMessage> Messages { get; private set; }

        /// <summary>Copies the chat session into a thread record, as the WhatsApp database loader fills it.</summary>
        public void Fill(BaseWhatsappMsgThreadRecord record)
        {
            record.id = ChatSessionID;
            record.contactwhatsappid = ContactJid ?? string.Empty;
            record.chatName = PartnerName ?? string.Empty;
            record.time = Date;
            record.lastmsgid = LastMessageID;
            record.snippet = Snippet ?? string.Empty;
            record.contactuid = ContactIdentifier ?? string.Empty;
            record.numberInfos.Add(new string[] { ZALRELIN.Device.IOS.Whatsapp.WhatsappMsgDB.JidToNumber(record.contactwhatsappid) });
            record.IsRecovered = Deleted;
        }
    }
}

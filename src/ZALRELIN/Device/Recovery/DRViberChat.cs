using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A Viber conversation (a row of ZCONVERSATION) with the messages <see cref="AppRecover"/>
    /// found for it.
    /// </summary>
    public class DRViberChat
    {
        public DRViberChat()
        {
            Messages = new List<DRViberMessage>();
            Numbers = new List<string>();
        }

        /// <summary>Z_PK of the conversation.</summary>
        public int ChatSessionID { get; internal set; }

        /// <summary>True when the conversation row is not in the table.</summary>
        public bool Deleted { get; internal set; }

        /// <summary>ZDATE of the conversation, else the time of the newest message found.</summary>
        internal DateTime Date { get; set; }

        /// <summary>Text of the newest message found.</summary>
        internal string Snippet { get; set; }

        /// <summary>Phone numbers of the members met in the messages found.</summary>
        internal List<string> Numbers { get; private set; }

        public List<DRViberMessage> Messages { get; private set; }

        /// <summary>Copies the conversation into a chat record with its members.</summary>
        public void Fill(BaseViberChatRecord record)
        {
            record.id = ChatSessionID;
            record.time = Date;
            record.snippet = Snippet;
            record.numberInfos.Add(Numbers.ToArray());
            record.IsRecovered = Deleted;
        }
    }
}

using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A Line chat (a row of ZCHAT) with the messages <see cref="AppRecover"/> found for it.
    /// </summary>
    public class DRLineChat
    {
        public DRLineChat()
        {
            Messages = new List<DRLineMessage>();
        }

        /// <summary>Z_PK of the chat.</summary>
        public int ChatSessionID { get; internal set; }

        /// <summary>True when the chat row is not in the table.</summary>
        public bool Deleted { get; internal set; }

        /// <summary>Mid of the partner or group.</summary>
        internal string Mid { get; set; }

        /// <summary>Text of the newest message found.</summary>
        internal string Snippet { get; set; }

        /// <summary>Time of the newest message found; DateTime.MinValue when none was.</summary>
        internal DateTime Date { get; set; }

        public List<DRLineMessage> Messages { get; private set; }

        /// <summary>Copies the chat into a chat record, its mid as the one member.</summary>
        public void Fill(BaseLineChatRecord record)
        {
            record.id = ChatSessionID;
            record.mid = Mid ?? string.Empty;
            record.time = Date;
            record.snippet = Snippet;
            record.numberInfos.Add(new string[] { record.mid });
            record.IsRecovered = Deleted;
        }
    }
}

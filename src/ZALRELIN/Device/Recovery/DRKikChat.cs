using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A Kik chat (a row of ZKIKCHAT, one per partner) with the messages <see cref="AppRecover"/>
    /// found for it.
    /// </summary>
    public class DRKikChat
    {
        public DRKikChat()
        {
            Messages = new List<DRKikMessage>();
        }

        /// <summary>
        /// Z_PK of the chat; for messages whose chat row is lost, the negated Z_PK of their partner
        /// (so it matches no loaded chat).
        /// </summary>
        public int ChatSessionID { get; internal set; }

        /// <summary>True when the chat row is not in the table.</summary>
        public bool Deleted { get; internal set; }

        /// <summary>The partner's user name.</summary>
        internal string UserName { get; set; }

        /// <summary>Body of the newest message found, else the partner's display name.</summary>
        internal string Snippet { get; set; }

        /// <summary>Time of the newest message found; DateTime.MinValue when none was.</summary>
        internal DateTime Date { get; set; }

        public List<DRKikMessage> Messages { get; private set; }

        /// <summary>Copies the chat into a chat record, its partner as the one member.</summary>
        public void Fill(BaseKikChatRecord record)
        {
            record.id = ChatSessionID;
            record.snippet = Snippet;
            record.time = Date;
            record.numberInfos.Add(new string[] { UserName ?? string.Empty });
            record.IsRecovered = Deleted;
        }
    }
}

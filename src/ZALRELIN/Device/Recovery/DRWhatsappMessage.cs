using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A WhatsApp message (a row of ZWAMESSAGE) found by <see cref="AppRecover"/>.
    /// </summary>
    public unsafe class DRWhatsappMessage
    {
        /// <summary>Z_PK of the message.</summary>
        public int RowID { get; internal set; }

        /// <summary>True when the row is no longer in the table (read from freed pages or the log).</summary>
        public bool Deleted { get; internal set; }

        public string Body { get; internal set; }

        public DateTime Date { get; internal set; }

        /// <summary>The sender's number (from its jid); empty for a message the account sent.</summary>
        public string Number { get; internal set; }

        /// <summary>The receiver's number of a message the account sent; empty for a received one.</summary>
        internal string ToNumber { get; set; }

        /// <summary>The partner's name, the receiver of a message the account sent.</summary>
        internal string ToName { get; set; }

        /// <summary>ZMESSAGETYPE (6: a notice WhatsApp writes itself).</summary>
        internal int MessageType { get; set; }

        /// <summary>
        /// The media item of the message (picture, video, voice, location snapshot); null for
        /// none. Valid until <see cref="AppRecover.Scan{T}"/> returns.
        /// </summary>
        public DRChatAttachment* LocationMOVAttach { get; internal set; }

        /// <summary>Copies the message into a message record, as the WhatsApp database loader fills it.</summary>
        public void Fill(BaseWhatsappMessageRecord record)
        {
            record.id = RowID;
            record.number = Number ?? string.Empty;
            record.toNumber = ToNumber ?? string.Empty;
            record.toName = ToName ?? string.Empty;
            record.text = Body;
            record.time = Date;
            record.msgType = ZALRELIN.Device.IOS.Whatsapp.WhatsappMsgDB.ToMsgType(MessageType);
            record.noticeType = MessageType == 6 ? MsgNoticeType.System : MsgNoticeType.None;
            record.IsRecovered = Deleted;
        }
    }
}

using System;
using ZALRELIN.Conversion.Kik;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A Kik message (a row of ZKIKMESSAGE) found by <see cref="AppRecover"/>.
    /// </summary>
    public class DRKikMessage
    {
        /// <summary>Z_PK of the message.</summary>
        public int RowID { get; internal set; }

        /// <summary>True when the row is no longer in the table (read from freed pages or the log).</summary>
        public bool Deleted { get; internal set; }

        public string Body { get; internal set; }

        public DateTime Date { get; internal set; }

        /// <summary>The sender; null for a message the account sent.</summary>
        public DRKikUser Number { get; internal set; }

        /// <summary>The receiver of a message the account sent; null for a received one.</summary>
        internal DRKikUser ToUser { get; set; }

        /// <summary>The content of a media message; null for a text.</summary>
        public DRKikAttachment Attachment { get; internal set; }

        /// <summary>Kind of the content (from its file type); 0 for a text or an unknown file.</summary>
        public MESSAGETYPE MsgType { get; internal set; }

        /// <summary>
        /// Copies the message into a message record, as the Kik database loader fills it: the
        /// sender's user name for a received message, the receiver's for a sent one.
        /// </summary>
        public void Fill(BaseKikMessageRecord record)
        {
            record.id = RowID;
            record.text = Body;
            record.time = Date;
            record.number = Number != null ? Number.Number : string.Empty;
            record.toNumber = ToUser != null ? ToUser.Number : string.Empty;
            record.toName = ToUser != null ? ToUser.Name : string.Empty;
            record.msgType = Attachment != null ? ZALRELIN.Device.MsgType.File : ZALRELIN.Device.MsgType.Text;
            record.noticeType = MsgNoticeType.None;
            record.IsRecovered = Deleted;
        }
    }
}

using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A Viber message (a row of ZVIBERMESSAGE) found by <see cref="AppRecover"/>.
    /// </summary>
    public unsafe class DRViberMessage
    {
        /// <summary>Z_PK of the message.</summary>
        public int RowID { get; internal set; }

        /// <summary>True when the row is no longer in the table (read from freed pages or the log).</summary>
        public bool Deleted { get; internal set; }

        public string Body { get; internal set; }

        public DateTime Date { get; internal set; }

        /// <summary>
        /// The sender (its phone number); null for a message the account sent. Valid until
        /// <see cref="AppRecover.Scan{T}"/> returns.
        /// </summary>
        public DRChatContact* Number { get; internal set; }

        /// <summary>The receiver's number of a message the account sent; empty for a received one.</summary>
        internal string ToNumber { get; set; }

        /// <summary>ZSTATE ("received" for a received message).</summary>
        internal string State { get; set; }

        /// <summary>ZATTACHMENT: Z_PK of the attachment row; 0 for none.</summary>
        internal int AttachmentID { get; set; }

        /// <summary>
        /// The media file of the message (picture, video, voice, location); null for none. Valid
        /// until <see cref="AppRecover.Scan{T}"/> returns.
        /// </summary>
        public DRChatAttachment* LocationMOVAttach { get; internal set; }

        /// <summary>Copies the message into a message record, as the Viber database loader fills it.</summary>
        public void Fill(BaseViberMessageRecord record)
        {
            record.id = RowID;
            record.text = Body;
            record.time = Date;
            record.state = State;
            record.attachmentid = AttachmentID;
            record.number = Number != null ? Number->Number : string.Empty;
            record.toNumber = ToNumber ?? string.Empty;
            record.msgType = AttachmentID > 0 ? MsgType.File : MsgType.Text;
            record.noticeType = MsgNoticeType.None;
            record.IsRecovered = Deleted;
        }
    }
}

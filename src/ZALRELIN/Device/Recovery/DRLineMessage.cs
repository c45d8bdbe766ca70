using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A Line message (a row of ZMESSAGE) found by <see cref="AppRecover"/>.
    /// </summary>
    public unsafe class DRLineMessage
    {
        /// <summary>Z_PK of the message.</summary>
        public int RowID { get; internal set; }

        /// <summary>True when the row is no longer in the table (read from freed pages or the log).</summary>
        public bool Deleted { get; internal set; }

        public string Body { get; internal set; }

        public DateTime Date { get; internal set; }

        /// <summary>
        /// The sender (its mid); null for a message the account sent. Valid until
        /// <see cref="AppRecover.Scan{T}"/> returns.
        /// </summary>
        public DRChatContact* Number { get; internal set; }

        /// <summary>The chat's mid, the receiver of a message the account sent.</summary>
        internal string ChatMid { get; set; }

        /// <summary>ZCONTENTTYPE: 1 picture, 2 video, 3 voice, 7 sticker, 13 contact, 14 file, else text.</summary>
        internal int ContentType { get; set; }

        /// <summary>
        /// Copies the message into a message record, as the Line database loader fills it: the
        /// sender's mid for a received message, the chat's mid as receiver of a sent one.
        /// </summary>
        public void Fill(BaseLineMessageRecord record)
        {
            bool outgoing = Number == null;
            record.id = RowID;
            record.text = Body;
            record.time = Date;
            record.msgType = ZALRELIN.Device.IOS.Line.LineDB.ToMsgType(ContentType);
            record.number = outgoing ? string.Empty : Number->Number;
            record.toNumber = outgoing ? ChatMid ?? string.Empty : string.Empty;
            record.noticeType = MsgNoticeType.None;
            record.IsRecovered = Deleted;
        }
    }
}

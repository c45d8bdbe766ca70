using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One message of a chat thread. Sender, text, time and kind live in the record.
    /// </summary>
    public abstract class BaseMsgItem<TRecord> : DataItem<TRecord>, IBaseMsgItem
        where TRecord : BaseMsgRecord, new()
    {
        protected BaseMsgItem()
        {
        }

        protected BaseMsgItem(TRecord record)
            : base(record)
        {
        }

        /// <summary>
        /// Copies sender, text, time, kind and receiver of another chat message. Sources of other
        /// kinds leave it as it was.
        /// </summary>
        public virtual void Assign(object source)
        {
            IBaseMsgItem item = source as IBaseMsgItem;
            if (item == null || ReferenceEquals(item, this))
            {
                return;
            }
            BaseMsgRecord src = item.MsgRecord;
            Record.number = src.number;
            Record.text = src.text;
            Record.time = src.time;
            Record.msgType = src.msgType;
            Record.noticeType = src.noticeType;
            Record.toNumber = src.toNumber;
            Record.toName = src.toName;
        }

        public string Number
        {
            get { return Record.number; }
            set { Record.number = value; }
        }

        public string Body
        {
            get { return Record.text; }
            set { Record.text = value; }
        }

        public DateTime Time
        {
            get { return Record.time; }
            set { Record.time = value; }
        }

        public MsgType MsgType
        {
            get { return Record.msgType; }
            set { Record.msgType = value; }
        }

        public MsgNoticeType NoticeType
        {
            get { return Record.noticeType; }
            set { Record.noticeType = value; }
        }

        public string ToNumber
        {
            get { return Record.toNumber; }
            set { Record.toNumber = value; }
        }

        public string ToName
        {
            get { return Record.toName; }
            set { Record.toName = value; }
        }

        BaseMsgRecord IBaseMsgItem.MsgRecord
        {
            get { return Record; }
        }
    }
}

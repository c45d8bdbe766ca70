using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A text message thread. Its id, last time and members live in the record; the contact of a
    /// member is looked up (OnLoadName) the first time it is read.
    /// </summary>
    public abstract class BaseSmsThread<TRecord> : DataItem<TRecord>
        where TRecord : IOSThreadRecord, new()
    {
        protected BaseSmsThread()
            : base(new TRecord())
        {
            Record.numberInfos.NameLoader = OnLoadName;
        }

        protected BaseSmsThread(TRecord record)
            : base(record)
        {
            if (record != null)
            {
                record.numberInfos.NameLoader = OnLoadName;
            }
        }

        /// <summary>
        /// Copies time, snippet, state and members of another text message thread. Sources of other
        /// kinds leave it as it was.
        /// </summary>
        public virtual void Assign(object source)
        {
            BaseSmsThread<TRecord> thread = source as BaseSmsThread<TRecord>;
            if (thread == null || ReferenceEquals(thread, this))
            {
                return;
            }
            Record.time = thread.Record.time;
            Record.snippet = thread.Record.snippet;
            Record.read = thread.Record.read;
            Record.ismadrid = thread.Record.ismadrid;
            Record.roomName = thread.Record.roomName;
            Record.numbers = thread.Record.numbers;
            Record.numberInfos.NameLoader = OnLoadName;
        }

        /// <summary>
        /// Looks up the contact of a member. The base shows the number itself as the name; threads
        /// fill in the contact when one matches.
        /// </summary>
        protected virtual void OnLoadName(IMsgNumber number)
        {
            number.ContactId = 0;
            number.ContactName = number.Number;
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>Time of the last message.</summary>
        public DateTime Time
        {
            get { return Record.time; }
            set { Record.time = value; }
        }

        /// <summary>Numbers of the members.</summary>
        public string[] Numbers
        {
            get { return Record.numbers; }
        }

        /// <summary>Name of a group chat; empty for a chat with one person.</summary>
        public string RoomName
        {
            get { return Record.roomName; }
        }
    }
}

using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One chat thread (conversation). The time of its last message, its snippet and the numbers
    /// of its members live in the record.
    /// </summary>
    public abstract class BaseMsgThread<TRecord> : DataItem<TRecord>, IBaseMsgThread
        where TRecord : BaseMsgThreadRecord, new()
    {
        protected BaseMsgThread()
        {
        }

        protected BaseMsgThread(TRecord record)
            : base(record)
        {
        }

        /// <summary>
        /// Copies time, snippet and member numbers of another chat thread. Sources of other kinds
        /// leave it as it was.
        /// </summary>
        public virtual void Assign(object source)
        {
            IBaseMsgThread thread = source as IBaseMsgThread;
            if (thread == null || ReferenceEquals(thread, this))
            {
                return;
            }
            BaseMsgThreadRecord src = thread.ThreadRecord;
            Record.time = src.time;
            Record.snippet = src.snippet;
            Record.numberInfos.Clear();
            Record.numberInfos.Add(src.numberInfos.ToArray());
        }

        /// <summary>Time of the last message.</summary>
        public DateTime Time
        {
            get { return Record.time; }
            set { Record.time = value; }
        }

        public string Snippet
        {
            get { return Record.snippet; }
            set { Record.snippet = value; }
        }

        /// <summary>Numbers (account ids) of the other members.</summary>
        public string[] Numbers
        {
            get { return Record.numberInfos.ToArray(); }
        }

        BaseMsgThreadRecord IBaseMsgThread.ThreadRecord
        {
            get { return Record; }
        }
    }
}

using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// An entry of a call log. Its data live in the record; the contact of its number is looked up
    /// (OnLoadName) the first time it is read through NumberInfo.
    /// </summary>
    public abstract class BaseCalllog<TRecord> : DataItem<TRecord>
        where TRecord : BaseCalllogRecord, new()
    {
        private MsgNumberInfo numberInfo;

        protected BaseCalllog()
            : base(new TRecord())
        {
        }

        protected BaseCalllog(TRecord record)
            : base(record)
        {
        }

        /// <summary>Queues the entry's change to be written.</summary>
        public abstract IAsyncTask Save(SyncItemCompletedHandler completed, object userState);

        /// <summary>
        /// Looks up the contact of the number. The base shows the number itself as the name; call
        /// logs fill in the contact when one matches.
        /// </summary>
        protected virtual void OnLoadName(IMsgNumber number)
        {
            number.ContactId = 0;
            number.ContactName = number.Number;
        }

        /// <summary>
        /// The number with its contact, looked up when first read.
        /// </summary>
        public IMsgNumber NumberInfo
        {
            get
            {
                if (numberInfo == null || numberInfo.Number != Record.number)
                {
                    numberInfo = new MsgNumberInfo(Record.number, OnLoadName);
                }
                return numberInfo;
            }
        }

        /// <summary>
        /// True when the record describes the same call: same number, time, duration and direction.
        /// </summary>
        public bool Equal(BaseCalllogRecord record)
        {
            if (record == null)
            {
                return false;
            }
            return string.Equals(Record.number, record.number)
                && Record.time == record.time
                && Record.duration == record.duration
                && Record.calltype == record.calltype;
        }

        public int Id
        {
            get { return Record.id; }
        }

        public string Number
        {
            get { return Record.number; }
        }

        public DateTime Time
        {
            get { return Record.time; }
        }

        public TimeSpan Duration
        {
            get { return Record.duration; }
        }

        public CallType CallType
        {
            get { return Record.calltype; }
        }
    }
}

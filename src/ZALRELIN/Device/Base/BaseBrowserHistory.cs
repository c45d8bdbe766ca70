using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A visited page held in a BaseBrowserHistoryRecord.
    /// </summary>
    public abstract class BaseBrowserHistory<T> : DataItem<T>, IBrowserHistory
        where T : BaseBrowserHistoryRecord, new()
    {
        protected BaseBrowserHistory()
            : base(new T())
        {
        }

        protected BaseBrowserHistory(T record)
            : base(record)
        {
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public string Title
        {
            get { return Record.title; }
            set { Record.title = value; }
        }

        public string Url
        {
            get { return Record.url; }
            set { Record.url = value; }
        }

        public DateTime VisitTime
        {
            get { return Record.visittime; }
            set { Record.visittime = value; }
        }

        public int VisitCount
        {
            get { return Record.visitcount; }
            set { Record.visitcount = value; }
        }
    }
}

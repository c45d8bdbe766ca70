namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A blocked number; its data live in the record.
    /// </summary>
    public abstract class BaseIOSBlockedCallItem<TRecord> : DataItem<TRecord>, IBlockedCallItem
        where TRecord : IOSBlockedCallItemRecord, new()
    {
        protected BaseIOSBlockedCallItem()
            : base(new TRecord())
        {
        }

        protected BaseIOSBlockedCallItem(TRecord record)
            : base(record)
        {
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public string Number
        {
            get { return Record.number; }
        }
    }
}

using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A call found by the database recovery scan of the call history.
    /// </summary>
    public class DRCallHistory
    {
        public int RowID { get; set; }
        public bool Deleted { get; set; }
        public string Address { get; set; }
        public DateTime Date { get; set; }
        /// <summary>Length of the call in seconds.</summary>
        public double Duration { get; set; }
        public CallType CallType { get; set; }

        /// <summary>Copies the call into a call record, with RowID as its id.</summary>
        public void Fill(BaseCalllogRecord record)
        {
            record.id = RowID;
            record.number = Address;
            record.time = Date;
            record.duration = TimeSpan.FromSeconds(Duration);
            record.calltype = CallType;
            record.extcalltype = ExtCallType.Normal;
            record.IsRecovered = Deleted;
        }
    }
}

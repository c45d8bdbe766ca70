using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A Viber call (a row of ZRECENT) found by <see cref="AppRecover"/>.
    /// </summary>
    public unsafe class DRViberCall
    {
        /// <summary>Z_PK of the call.</summary>
        public int RowID { get; internal set; }

        /// <summary>True when the row is no longer in the table (read from freed pages or the log).</summary>
        public bool Deleted { get; internal set; }

        public DateTime Date { get; internal set; }

        /// <summary>Length of the call in seconds.</summary>
        public double Duration { get; internal set; }

        /// <summary>ZCALLTYPE read as a call type.</summary>
        internal CallType CallType { get; set; }

        /// <summary>
        /// The other side (its phone number); null when its number row is lost. Valid until
        /// <see cref="AppRecover.Scan{T}"/> returns.
        /// </summary>
        public DRChatContact* Contact { get; internal set; }

        /// <summary>Copies the call into a call record of Viber.</summary>
        public void Fill(BaseViberCallLog record)
        {
            record.id = RowID;
            record.number = Contact != null ? Contact->Number : string.Empty;
            record.time = Date;
            record.duration = TimeSpan.FromSeconds(Duration);
            record.calltype = CallType;
            record.extcalltype = ExtCallType.Viber;
            record.IsRecovered = Deleted;
        }
    }
}

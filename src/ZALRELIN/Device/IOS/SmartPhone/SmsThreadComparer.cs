/*
 * Sorts SmsDBThread items newest first by their time value.
 */
using System ;
using System.Collections.Generic ;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public class SmsThreadComparer : IComparer<SmsDBThread>
    {
        public SmsThreadComparer() { }

        public int Compare(SmsDBThread x, SmsDBThread y)
        {
            // The arguments are swapped to reverse the order: if x.time is later than y.time, the
            // result is negative and x sorts first. A null x or y throws when time is read.
            return DateTime.Compare(y.time, x.time);
        }
    }
}

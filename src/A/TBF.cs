/*
 * An alarm entry whose TD copies only CE from another LKH.
 */
using ZALRELIN.Device;

using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal class TBF : TMH<UMH>, ZJK
    {
        public void TD(object other)
        {
            LKH otherItem = other as LKH;
            if (otherItem != null)
            {
                CE = otherItem.CE;
            }
        }
    }
}

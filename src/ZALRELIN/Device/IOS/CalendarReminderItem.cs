/*
 * A single reminder holding a minutes value and a random id. Assign copies only Minutes, and only
 * from an ICalendarReminderItem; any other source leaves the item unchanged.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    class CalendarReminderItem : BaseReminderItem<BaseReminderItemRecord>, IMobileAssignable
    {
        public CalendarReminderItem(long minutes)
        {
            // The id comes from a Random seeded with a new Guid's hash, as attendee ids do.
            this.Record.id = new System.Random(System.Guid.NewGuid().GetHashCode()).Next();
            this.Record.minutes  = minutes;
        }

        #region IMobileAssignable 成员
        public void Assign(object src)
        {
            ICalendarReminderItem item = src as ICalendarReminderItem;
            if (item != null)
            {
                this.Minutes = item.Minutes;
            }
        }
        #endregion
    }
}

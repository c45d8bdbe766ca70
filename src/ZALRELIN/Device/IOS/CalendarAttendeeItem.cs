/*
 * Wraps one calendar attendee's name and email in an AttendeeRecord held by the DataItem base and
 * exposes them through ICalendarAttendeeItem. The id is generated once at construction and is
 * read-only afterwards.
 */
using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    class CalendarAttendeeItem : DataItem<CalendarAttendeeItem.AttendeeRecord>, ICalendarAttendeeItem
    {
        #region ICalendarReminderItem 成员
        public CalendarAttendeeItem(string name, string email)
        {
            // Seeds a fresh Random from a new Guid's hash and takes Next(), giving the id a
            // non-negative int below int.MaxValue.
            Record.id = new System.Random(System.Guid.NewGuid().GetHashCode()).Next();
            this.Record.name = name;
            this.Record.email = email;
        }


        public int Id
        {
            get { return Record.id; }
        }

        public string Name
        {
            get
            {
                return Record.name;
            }
            set
            {
                Record.name = value;
            }
        }

        public string Email
        {
            get
            {
                return Record.email;
            }
            set
            {
                Record.email = value;
            }
        }
        #endregion

        public class AttendeeRecord : DataRecord
        {
            public int id;
            public string name;
            public string email;
        }
    }
}

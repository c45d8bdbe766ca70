using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// An event of a device calendar. Times are local; RepeatUntilTime is DateTime.MinValue when the
    /// event repeats for ever.
    /// </summary>
    public interface ICalendarEvent
    {
        int Id { get; }
        int CalendarId { get; set; }
        string CalendarName { get; }
        string Title { get; set; }
        string Place { get; set; }
        string Description { get; set; }
        string Notes { get; set; }
        bool AllDay { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        TimeSpan Duration { get; set; }
        CalendarEventRepeatType Repeat { get; set; }
        DateTime RepeatUntilTime { get; set; }
        int RepeatCount { get; set; }
        int Interval { get; set; }
        string AccountName { get; }
        string AccountType { get; }
        bool HasAlarm { get; }
        CalendarEventTransparency IsTransparency { get; set; }
        CalendarEventStatus Status { get; set; }
        CalendarEventVisibility Visibility { get; set; }
        int OriginID { get; }
        DateTime OriginDate { get; }
        int InviteStatus { get; }
        ICalendarReminderList Reminders { get; }
        ICalendarAttendeeList Attendees { get; }
        void BeginEdit();
        void EndEdit();
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A to-do of the device's Reminders app.
    /// </summary>
    public interface IReminder
    {
        int Id { get; }
        string Title { get; set; }
        string Description { get; set; }
        DateTime AddedTime { get; set; }
        DateTime ModifiedTime { get; set; }
        DateTime DueTime { get; set; }
        int Priority { get; set; }
        string List { get; set; }
        string Location { get; set; }
        string LocationTitle { get; set; }
        int Repeat { get; set; }
        int RepeatInterval { get; set; }
        int RepeatWeekOfMonth { get; set; }
        int RepeatWeekDay { get; set; }
        int RepeatDays { get; set; }
        DateTime EndRepeatTime { get; set; }
        bool IsFlagged { get; set; }
    }
}

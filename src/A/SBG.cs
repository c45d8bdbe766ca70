/*
 * Returns the RuntimeTypeHandle of CalendarRecurrenceRecord, via typeof.
 */
namespace A {
  internal static class SBG {
    public static System.RuntimeTypeHandle I() {
      return
      typeof(ZALRELIN.Device.IOS.Calendars.CalendarRecurrenceRecord).TypeHandle;
    }
  }
}

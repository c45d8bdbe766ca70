/*
 * Returns the RuntimeTypeHandle of CalendarDisplayAlarmRecord, via typeof.
 */
namespace A {
  internal static class QBG {
    public static System.RuntimeTypeHandle I() {
      return
      typeof(ZALRELIN.Device.IOS.Calendars.CalendarDisplayAlarmRecord).TypeHandle;
    }
  }
}

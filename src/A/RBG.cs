/*
 * Casts an object to CalendarDisplayAlarmRecord; a wrong type throws InvalidCastException.
 */
namespace A {
  internal static class RBG {
    public static
      ZALRELIN.Device.IOS.Calendars.CalendarDisplayAlarmRecord I(object I) {
      return (ZALRELIN.Device.IOS.Calendars.CalendarDisplayAlarmRecord)I;
    }
  }
}

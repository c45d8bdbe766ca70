/*
 * Casts an object to CalendarRecurrenceRecord; other types throw.
 */
namespace A {
  internal static class TBG {
    public static
      ZALRELIN.Device.IOS.Calendars.CalendarRecurrenceRecord I(object I) {
      return (ZALRELIN.Device.IOS.Calendars.CalendarRecurrenceRecord)I;
    }
  }
}

/*
 * Casts an object to CalendarEventRecord; a mismatch throws InvalidCastException.
 */
namespace A {
  internal static class PBG {
    public static ZALRELIN.Device.IOS.Calendars.CalendarEventRecord I(
      object I) {
      return (ZALRELIN.Device.IOS.Calendars.CalendarEventRecord)I;
    }
  }
}

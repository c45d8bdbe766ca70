/*
 * Casts an object to CalendarEntityRecord; a mismatch throws InvalidCastException.
 */
namespace A {
  internal static class NBG {
    public static ZALRELIN.Device.IOS.Calendars.CalendarEntityRecord
      I(object I) {
      return (ZALRELIN.Device.IOS.Calendars.CalendarEntityRecord)I;
    }
  }
}

/*
 * Returns the runtime type handle of CalendarEntityRecord, via a typeof expression.
 */
namespace A {
  internal static class MBG {
    public static System.RuntimeTypeHandle I() {
      return
      typeof(ZALRELIN.Device.IOS.Calendars.CalendarEntityRecord).TypeHandle;
    }
  }
}

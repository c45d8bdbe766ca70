/*
 * Returns CalendarEventRecord's RuntimeTypeHandle, obtained through typeof.
 */
namespace A {
  internal static class OBG {
    public static System.RuntimeTypeHandle I() {
      return
      typeof(ZALRELIN.Device.IOS.Calendars.CalendarEventRecord).TypeHandle;
    }
  }
}

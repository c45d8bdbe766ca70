/*
 * True when both DateTimes have equal ticks, regardless of their Kind.
 */
namespace A {
  internal static class HBG {
    public static bool I(System.DateTime I, System.DateTime Z) {
      return I == Z;
    }
  }
}

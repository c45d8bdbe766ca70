/*
 * True when the two DateTimes differ in ticks; Kind is ignored.
 */
namespace A {
  internal static class JCG {
    public static bool I(System.DateTime I, System.DateTime Z) {
      return I != Z;
    }
  }
}

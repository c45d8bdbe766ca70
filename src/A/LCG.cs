/*
 * Returns the object as DBNull, or null for any non-DBNull value.
 */
namespace A {
  internal static class LCG {
    public static System.DBNull I(object I) {
      return I as System.DBNull;
    }
  }
}

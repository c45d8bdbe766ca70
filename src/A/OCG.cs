/*
 * Casts an object to DataRow; null stays null, others must match.
 */
namespace A {
  internal static class OCG {
    public static System.Data.DataRow I(object I) {
      return (System.Data.DataRow)I;
    }
  }
}

/*
 * Allocates a SQLiteParameter array; every slot starts as null.
 */
namespace A {
  internal static class MCG {
    public static System.Data.SQLite.SQLiteParameter[] I(int I) {
      return new System.Data.SQLite.SQLiteParameter[I];
    }
  }
}

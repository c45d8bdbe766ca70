/*
 * Shared static SQLiteParameter array; null until some code assigns one.
 */
namespace A {
  internal static class GHG {
    public static System.Data.SQLite.SQLiteParameter[] I;
  }
}

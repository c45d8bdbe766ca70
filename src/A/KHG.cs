/*
 * Shared static SQLiteTransaction field; null when none is stored.
 */
using System.Data.SQLite;

namespace A {
  internal static class KHG {
    public static SQLiteTransaction I;
  }
}

/*
 * Shares one SQLiteTransaction; the holder never commits, rolls back or disposes it.
 */
using System.Data.SQLite;
namespace A {
    internal sealed class SqliteTransactionHolder {
        internal static SQLiteTransaction Value;
    }
}

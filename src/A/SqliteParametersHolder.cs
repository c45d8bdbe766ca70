/*
 * Shares one array of SQLite command parameters through a static field.
 */
using System.Data.SQLite;
namespace A {
    internal sealed class SqliteParametersHolder {
        internal static SQLiteParameter[] Value;
    }
}

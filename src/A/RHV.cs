/*
 * Allocates a SQLiteParameter array of the given length, with every element null.
 */
using System.Data.SQLite;

namespace A
{
    internal sealed class RHV
    {
        internal static SQLiteParameter[] I(int length)
        {
            return new SQLiteParameter[length];
        }
    }
}

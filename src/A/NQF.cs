/*
 * Allocates an SQLiteParameter array of the given length, with every slot null.
 */
using System;

namespace A
{
    internal sealed class NQF
    {
        internal static System.Data.SQLite.SQLiteParameter[] I(System.Int32 length)
        {
            return new System.Data.SQLite.SQLiteParameter[length];
        }
    }
}

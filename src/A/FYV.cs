using System.Data.SQLite;

namespace A
{
     sealed class FYV
    {
        /// <summary>
        /// A shared parameter array; concurrent commands reusing it would overwrite each other's
        /// values.
        /// </summary>
        internal static SQLiteParameter[] I;
    }
}

using System.Data.SQLite;

namespace A
{
     sealed class LEV
    {
        /// <summary>
        /// A static SQLite transaction; only one can be open per connection at a time.
        /// </summary>
        internal static SQLiteTransaction I;
    }
}

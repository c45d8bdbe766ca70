using System.Data.SQLite;

namespace A
{
     sealed class EHV
    {
        /// <summary>
        /// A shared static KKQ reference.
        /// </summary>
        internal static KKQ I;
    }
}

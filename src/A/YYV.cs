using System.Data.SQLite;

namespace A
{
     sealed class YYV
    {
        /// <summary>
        /// A shared RMV array; a new array can be allocated with ZEV.I.
        /// </summary>
        internal static RMV[] I;
    }
}

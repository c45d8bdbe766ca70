using System.Collections.Generic;

namespace A
{
     sealed class QEV
    {
        /// <summary>
        /// A shared static list of LNV.TXV items.
        /// </summary>
        internal static System.Collections.Generic.IList<LNV.TXV> I;
    }
}

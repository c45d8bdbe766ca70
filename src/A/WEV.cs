using System.Collections.Generic;

namespace A
{
     sealed class WEV
    {
        /// <summary>
        /// A shared static list of USV items.
        /// </summary>
        internal static System.Collections.Generic.IList<USV> I;
    }
}

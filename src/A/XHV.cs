using System;

namespace A
{
     sealed class XHV
    {
        /// <summary>
        /// Compares ticks only, so the same instant with different Kind values counts as equal.
        /// </summary>
        internal static bool I(DateTime I, DateTime Z)
        {
            return I != Z; 
        }
    }
}

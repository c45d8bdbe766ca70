using System;

namespace A
{
     sealed class ZTV
    {
        /// <summary>
        /// A strict comparison, so equal times return false; only ticks are compared.
        /// </summary>
        internal static bool I(DateTime I, DateTime Z)
        {
            return I > Z;
        }
    }
}

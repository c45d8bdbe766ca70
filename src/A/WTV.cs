using System;

namespace A
{
     sealed class WTV
    {
        /// <summary>
        /// The result is negative when Z is later than I; Kind is ignored.
        /// </summary>
        internal static TimeSpan I(DateTime I, DateTime Z)
        {
            return I - Z;
        }
    }
}

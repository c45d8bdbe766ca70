using System;

namespace A
{
     sealed class VAV
    {
        /// <summary>
        /// String concatenation treats null parts as empty, so the result is never null.
        /// </summary>
        internal static String I(String I, String Z, String DL)
        {
            return I + Z + DL;
        }
    }
}

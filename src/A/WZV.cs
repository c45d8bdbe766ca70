using System;

namespace A
{
     sealed class WZV
    {
        /// <summary>
        /// Compares the strings by value, ordinally; two nulls count as equal.
        /// </summary>
        internal static bool I(String I, String Z)
        {
            return I != Z;
        }
    }
}

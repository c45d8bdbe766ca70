using System;

namespace A
{
     sealed class YTV
    {
        /// <summary>
        /// Compares the strings by value, ordinally and case-sensitively; two nulls compare equal.
        /// </summary>
        internal static bool I(String I, String Z)
        {
            return I == Z; 
        }
    }
}

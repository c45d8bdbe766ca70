using System;

namespace A
{
     internal sealed class TYV
    {
        /// <summary>
        /// Returns true when the versions are equal, because the test is &gt;=.
        /// </summary>
        internal static bool I(Version I, Version Z)
        {
            return I >= Z; 
        }
    }
}

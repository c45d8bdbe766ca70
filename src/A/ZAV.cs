using System;
using Array = System.Array;

namespace A
{
     sealed class ZAV
    {
        /// <summary>
        /// Uses 'as', so callers get null for any non-XIP argument.
        /// </summary>
        internal static XIP I(object I)
        {
            return I as XIP;
        }
    }
}

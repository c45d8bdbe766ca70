using System.Drawing;

namespace A
{
     sealed class CKV
    {
        /// <summary>
        /// A shared static Image whose disposal is not managed by this class.
        /// </summary>
        internal static Image I;
    }
}

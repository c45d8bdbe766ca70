using System.IO;

namespace A
{
     sealed class KYV
    {
        /// <summary>
        /// A shared static Stream that this class does not dispose.
        /// </summary>
        internal static Stream I;
    }
}

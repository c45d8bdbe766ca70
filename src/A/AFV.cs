using System.IO;

namespace A
{
     sealed class AFV
    {
        /// <summary>
        /// A shared static stream with no synchronization, seen by all threads.
        /// </summary>
        internal static MemoryStream I;
    }
}

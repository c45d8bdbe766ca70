using System.Threading;

namespace A
{
     sealed class GKV
    {
        /// <summary>
        /// A System.Threading.Timer; keeping it in a static field stops it from being garbage
        /// collected.
        /// </summary>
        internal static Timer I;
    }
}

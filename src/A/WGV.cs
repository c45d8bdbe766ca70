using System.ComponentModel;

namespace A
{
     sealed class WGV
    {
        /// <summary>
        /// A static event handler that keeps its subscribers reachable.
        /// </summary>
        internal static ProgressChangedEventHandler I;
    }
}

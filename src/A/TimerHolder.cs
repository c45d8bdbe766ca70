/*
 * Shares one System.Threading.Timer; the holder never stops or disposes it.
 */
using System.Threading;
namespace A {
    internal sealed class TimerHolder {
        internal static Timer Value;
    }
}

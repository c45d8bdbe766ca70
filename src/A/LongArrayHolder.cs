/*
 * Shares one array of longs through a static field visible to every caller.
 */
namespace A {
    internal sealed class LongArrayHolder {
        internal static long[] Value;
    }
}

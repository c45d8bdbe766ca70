/*
 * Keeps one TCF reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class TcfHolder {
        internal static TCF Value;
    }
}

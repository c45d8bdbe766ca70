/*
 * Keeps one IEF reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class IefHolder {
        internal static IEF Value;
    }
}

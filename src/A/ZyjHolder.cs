/*
 * Keeps one ZYJ reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class ZyjHolder {
        internal static ZYJ Value;
    }
}

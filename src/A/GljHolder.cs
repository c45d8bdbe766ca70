/*
 * Keeps one GLJ reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class GljHolder {
        internal static GLJ Value;
    }
}

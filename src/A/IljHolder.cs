/*
 * Keeps one ILJ reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class IljHolder {
        internal static ILJ Value;
    }
}

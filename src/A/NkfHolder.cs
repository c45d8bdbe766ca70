/*
 * Keeps one NKF reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class NkfHolder {
        internal static NKF Value;
    }
}

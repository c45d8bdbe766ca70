/*
 * Keeps one DKF reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class DkfHolder {
        internal static DKF Value;
    }
}

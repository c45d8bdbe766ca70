/*
 * Keeps one HWD reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class HwdHolder {
        internal static HWD Value;
    }
}

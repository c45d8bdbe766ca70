/*
 * Keeps one VFF reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class VffHolder {
        internal static VFF Value;
    }
}

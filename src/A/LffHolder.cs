/*
 * Keeps one LFF reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class LffHolder {
        internal static LFF Value;
    }
}

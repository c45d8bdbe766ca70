/*
 * Keeps one YEB reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class YebHolder {
        internal static YEB Value;
    }
}

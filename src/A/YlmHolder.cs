/*
 * Keeps one YLM reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class YlmHolder {
        internal static YLM Value;
    }
}

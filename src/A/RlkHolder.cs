/*
 * Keeps one RLK reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class RlkHolder {
        internal static RLK Value;
    }
}

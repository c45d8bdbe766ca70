/*
 * Keeps one PKF reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class PkfHolder {
        internal static PKF Value;
    }
}

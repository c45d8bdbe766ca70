/*
 * Keeps one XLF reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class XlfHolder {
        internal static XLF Value;
    }
}

/*
 * Keeps one IMF array in a static field shared by all callers.
 */
namespace A {
    internal sealed class ImfArrayHolder {
        internal static IMF[] Value;
    }
}

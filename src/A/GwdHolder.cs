/*
 * Keeps one GWD reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class GwdHolder {
        internal static GWD Value;
    }
}

/*
 * Keeps one BKK reference in a static field visible to every caller.
 */
namespace A {
    internal sealed class BkkHolder {
        internal static BKK Value;
    }
}

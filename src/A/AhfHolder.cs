/*
 * Keeps one AHF reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class AhfHolder {
        internal static AHF Value;
    }
}

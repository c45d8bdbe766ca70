/*
 * Shares one string through a static field visible to every caller.
 */
namespace A {
    internal sealed class StringHolder {
        internal static string Value;
    }
}

/*
 * Shares one object of any type through a static field visible to every caller.
 */
namespace A {
    internal sealed class ObjectHolder {
        internal static object Value;
    }
}

/*
 * Keeps one KMF reference in a static field shared by all callers.
 */
namespace A {
    internal sealed class KmfHolder {
        internal static KMF Value;
    }
}

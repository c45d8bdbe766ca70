/*
 * Returns value as TOH, or null for null input or another type.
 */
namespace A {
    internal sealed class TohTryCast {
        internal static TOH From(object value) {
            return value as TOH;
        }
    }
}

/*
 * Shares one INativeMediaLibrary COM reference through a static field for every caller.
 */
namespace A {
    internal sealed class NativeMediaLibraryHolder {
        internal static INativeMediaLibrary Value;
    }
}

/*
 * Shares one Stream through a static field; the holder never disposes it.
 */
namespace A {
    internal sealed class StreamHolder {
        internal static System.IO.Stream Value;
    }
}

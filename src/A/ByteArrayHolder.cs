/*
 * Shares one byte array through a static field, so every reader sees the same instance.
 */
namespace A {
    internal sealed class ByteArrayHolder {
        internal static byte[] Value;
    }
}

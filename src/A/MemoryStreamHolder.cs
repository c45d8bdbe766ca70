/*
 * Shares one MemoryStream through a static field; the holder never disposes it.
 */
using System.IO;
namespace A {
    internal sealed class MemoryStreamHolder {
        internal static MemoryStream Value;
    }
}

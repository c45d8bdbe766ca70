/*
 * Shares one IMediaDatabase through a static field; the holder itself never disposes it.
 */
namespace A {
    internal sealed class MediaDatabaseHolder {
        internal static IMediaDatabase Value;
    }
}

/*
 * Shares one IRemoteMediaInfo reference through a static field for every caller.
 */
using Syromex.Multimedia.MediaInfo;
namespace A {
    internal sealed class RemoteMediaInfoHolder {
        internal static IRemoteMediaInfo Value;
    }
}

/*
 * Shared static IRemoteMediaInfo field; it holds null until assigned.
 */
using Syromex.Multimedia.MediaInfo;
using Syromex.Multimedia.MetaTags;

namespace A {
	internal static class QGG {
    public static IRemoteMediaInfo I;
	}
}

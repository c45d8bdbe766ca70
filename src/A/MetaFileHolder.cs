/*
 * Shares one AbstractMetaFile instance through a static field visible to every caller.
 */
using Syromex.Multimedia.MetaTags;
namespace A {
    internal sealed class MetaFileHolder {
        internal static AbstractMetaFile Value;
    }
}

/*
 * Shares one System.Drawing Image through a static field; the holder never disposes it.
 */
using System.Drawing;
namespace A {
    internal sealed class ImageHolder {
        internal static Image Value;
    }
}

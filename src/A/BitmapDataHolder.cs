/*
 * Shares one BitmapData result of LockBits through a single static field.
 */
using System.Drawing.Imaging;
namespace A {
    internal sealed class BitmapDataHolder {
        internal static BitmapData Value;
    }
}

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Helper.Extensions.Drawing;
using ZALRELIN;
using ZALRELIN.Drawing;

namespace A {
    internal partial class TOV : RVL.OVL {
        private ZIV gu;
        private CIV gv;
        private Size gw;
        private GDN gx;

        public TOV(ZIV I, CIV Z, GDN DL, System.Drawing.Size LL, ZALRELIN.Device.SyncCompletedHandler WL, object QL) : base(I.JU.ZW.I, WL, QL) {
            gu = I;
            gv = Z;
            gw = LL;
            gx = DL;
        }

        protected override bool I(object I) {
            Stream stream = gx.ZL(FileOptions.SequentialScan);
            try {
                return YV(gv, gw, stream);
            } finally {
                if (stream != null) {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// The pixels are locked only long enough to build the new bitmap. The result is copied
        /// out of the locked pixels, so it does not depend on that memory after unlock.
        /// </summary>
        private static Bitmap YV(Bitmap I, Rectangle Z) {
            System.Drawing.Imaging.BitmapData bitmapData = I.LockBits(Z, ImageLockMode.ReadOnly, I.PixelFormat);
            Bitmap view = new Bitmap(Z.Width, Z.Height, bitmapData.Stride, bitmapData.PixelFormat, bitmapData.Scan0);
            if (view.PixelFormat == PixelFormat.Format1bppIndexed || view.PixelFormat == PixelFormat.Format4bppIndexed || view.PixelFormat == PixelFormat.Format8bppIndexed) {
                view.Palette = I.Palette;
            }
            Bitmap result = view.Clone(new Rectangle(0, 0, Z.Width, Z.Height), view.PixelFormat);
            view.Dispose();
            I.UnlockBits(bitmapData);
            return result;
        }
    }
}

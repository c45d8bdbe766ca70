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
        /// The pixels are locked only long enough to build the new bitmap. The result shares Scan0
        /// with the source, so it depends on that memory after unlock and must not outlive the
        /// source.
        /// </summary>
        private static Bitmap YV(Bitmap I, Rectangle Z) {
            System.Drawing.Imaging.BitmapData bitmapData = I.LockBits(Z, ImageLockMode.ReadOnly, I.PixelFormat);
            Bitmap result = new Bitmap(Z.Width, Z.Height, bitmapData.Stride, bitmapData.PixelFormat, bitmapData.Scan0);
            I.UnlockBits(bitmapData);
            return result;
        }
    }
}

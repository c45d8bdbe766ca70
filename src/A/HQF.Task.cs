using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace A
{
    internal partial class HQF : OYE.JYE
    {
        private VVF owner;

        private BWF track;

        private System.Drawing.Size size;

        private YIL target;

        public HQF(VVF owner, BWF track, YIL target, System.Drawing.Size size, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(owner.PS.VC.I, completed, state)
        {
            this.owner = owner;
            this.track = track;
            this.size = size;
            this.target = target;
        }

        protected override bool I(object state)
        {
            bool result;
            using (System.IO.Stream stream = this.target.FF(FileOptions.SequentialScan))
            {
                result = this.VF(this.track, this.size, stream);
            }
            return result;
        }

        /// <summary>
        /// The rectangle must lie inside source, or LockBits throws. The locked bits are wrapped
        /// without copying and then cloned, so the result owns its pixels and stays valid after
        /// UnlockBits. The wrapper is disposed before unlocking.
        /// </summary>
        private static Bitmap CropBitmap(Bitmap source, System.Drawing.Rectangle area)
        {
            BitmapData bitmapData = source.LockBits(area, ImageLockMode.ReadOnly, source.PixelFormat);
            Bitmap result;
            using (Bitmap view = new Bitmap(area.Width, area.Height, bitmapData.Stride, bitmapData.PixelFormat, bitmapData.Scan0))
            {
                result = view.Clone(new System.Drawing.Rectangle(0, 0, area.Width, area.Height), bitmapData.PixelFormat);
            }
            source.UnlockBits(bitmapData);
            return result;
        }
    }
}

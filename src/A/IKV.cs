using System.Drawing.Imaging;

namespace A
{
     sealed class IKV
    {
        /// <summary>
        /// Locked bitmap data; it stays valid only until UnlockBits is called.
        /// </summary>
        internal static BitmapData I;
    }
}

namespace FluxJpeg.Core
{
    /// <summary>
    /// Color Model for JPEG
    /// </summary>
    public struct ColorModel {
        /// <summary>
        /// Current Color space of the bitmap
        /// </summary>
        public ColorSpace colorspace;
        /// <summary>
        /// Does the bitmap have opacity data encoded
        /// </summary>
        public bool Opaque;
    } /* end ColorModel */

    /// <summary>
    /// ColorSpaces supported by JPEG baseline encoding
    /// </summary>
    public enum ColorSpace {
        /// <summary>
        /// Members take 0, 1 and 2 in order, so inserting one shifts the later values.
        /// </summary>
        Gray,
        YCbCr,
        RGB,
    } /* end ColorSpace */    
}


/*
 * Holds the values for one artwork image as plain read-write properties: its size, padding,
 * offset, identifiers, byte size and file path. No setter checks or derives anything, so each int
 * and long stays zero and the path stays null until a caller sets it.
 */
namespace ZALRELIN.Device.IOS.Utility
{
    /// <summary>
    /// 封面Item
    /// </summary>
    public class ArtworkItem
    {
        private int width; /*封面宽度*/
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        private int height; /*封面高度*/
        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        private int widthPad;/*宽度补充值*/
        public int WidthPading
        {
            get { return widthPad; }
            set { widthPad = value; }
        }

        private int heightPad;/*高度补充值*/
        public int HeigthPading
        {
            get { return heightPad; }
            set { heightPad = value; }
        }

        private int offset;/*封面偏移值*/
        public int Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        /// <summary>
        /// Unlike the other identifiers here, this one is a long rather than an int.
        /// </summary>
        private long artworkpid;/*分割图片的pid*/
        public long Artworkpid
        {
            get { return artworkpid; }
            set { artworkpid = value; }
        }

        private int artworkID;/*封面id*/
        public int ArtworkID
        {
            get { return artworkID; }
            set { artworkID = value; }
        }

        /// <summary>
        /// Setters accept any int, including negative values. Nothing ties ImageSize to Width,
        /// Height or the padding values; each is stored on its own.
        /// </summary>
        private int imageSize;/*图片大小*/
        public int ImageSize
        {
            get { return imageSize; }
            set { imageSize = value; }
        }

        private string artworkFilePath;/*封面图片的路径*/
        public string ArtworkFilePath
        {
            get { return artworkFilePath; }
            set { artworkFilePath = value; }
        }

        private int collerationID;/*图片的连续ID,用于记录数据库中图片与文件系统当中图片的先后次序*/
        public int CollerationID
        {
            get { return collerationID; }
            set { collerationID = value; }
        }
    }
}

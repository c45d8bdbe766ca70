using System;
using System.Drawing;
using System.IO;

namespace A
{
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Summary description for ImageInfo.
    /// </summary>
    internal class ImageInfo : JMF
    {
        /// <summary>
        /// Folder prefix given to both thumbnail name builders in I.
        /// </summary>
        private const string ThumbFolder = "Photos/Thumbs/";

        #region 属性
        /// <summary>
        /// 设备文件设备对象
        /// </summary>
        public VKF Device { get { return DRF.I(base.UF); } }
        /// <summary>
        /// 文件路径
        /// </summary>
        public string RelativePath { get { return KSF.I(((IMF)this).UF); } }
        #endregion

        #region 构造&析构
        /// <summary>
        /// 构造一个新的实例
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="file"></param>
        /// <param name="el"></param>
        /// <param name="device"></param>
        /// <param name="transfer"></param>
        public ImageInfo(string filePath, VKF file, ZYJ el, BKK device, object transfer)
            : base(filePath, file, null, el, device, transfer, null, FKK.Photo)
        {
        }
        #endregion

        #region 方法
        /// <summary>
        /// base.I(obj) always runs; the result is true only when it succeeds and a thumbnail was
        /// written, so a null vp yields false.
        /// </summary>
        protected override bool I(object obj)
        {
            bool Done = false;
            if (null != vp)
            {
                WEB wc = vp.I;
                // Photos get the fixed thumbnail name "to.thm", and every other type gets a name
                // built from its LC value. The name goes to thumbPath; base.UF stays the source.
                string thumbPath;
                if (base.UF.AD == ZALRELIN.Device.MediaType.Photo)
                    thumbPath = COF.I(ThumbFolder, base.UF, "to.thm");
                else
                    thumbPath = MQF.I(ThumbFolder, base.UF, XNF.I(685), base.UF.LC);
                // Both streams are disposed when the blocks end, destination first; random access
                // matters because CreateThumbOrignalImg seeks the source back after decoding.
                using (var stream = YYJ.HC(((JMF)this).UF.PB(FileOptions.RandomAccess)))
                {
                    using (Stream thmStream = wc.EB(thumbPath))
                    {
                        // Photo and every type other than Audio are decoded as images, so an item
                        // relabelled Audio by LoadImageInfo never reaches Image.FromStream here.
                        switch (base.UF.AD)
                        {
                            case ZALRELIN.Device.MediaType.Audio:
                                {
                                    Done = CreateThumbID3(stream, thmStream);
                                }
                                break;
                            default:
                                {
                                    Done = CreateThumbOrignalImg(stream, thmStream);
                                }
                                break;
                        }
                    }
                }
            }
            return base.I(obj) && Done;
        }
        bool CreateThumbID3(Stream srcStream, Stream dstStream)
        {
            return base.UF(srcStream, dstStream);
        }
        /// <summary>
        /// 创建缩略图
        /// </summary>
        /// <param name="srcStream">源数据流</param>
        /// <param name="dstStream">指定路径目标流</param>
        /// <returns>成功</returns>
        bool CreateThumbOrignalImg(Stream srcStream, Stream dstStream)
        {
            // Image.FromStream reads forward, so the start is restored before UF to give the
            // writer the file from the same point, and again in finally so the caller's position
            // survives success and failure.
            var srcpos = srcStream.Position;
            try
            {
                var img = Image.FromStream(srcStream);
                try
                {
                    calcImageInfo(img);

                    srcStream.Position = srcpos;
                    return UF(srcStream, dstStream, img);
                }
                finally
                {
                    if (img != null) { img.Dispose(); }
                }
            }
            catch (Exception e)
            {
                // An unreadable image, a date ParseExifDate rejects, or a failure inside UF all
                // end here as a logged false.
                OUK.Z(XNF.I(122881), e);
                return false;
            }
            finally { 
                srcStream.Position = srcpos;
            }
        }
        /// <summary>
        /// 根据缩略图类型计算新的源矩形或目标矩形
        /// </summary>
        /// <param name="srcRect">源矩形</param>
        /// <param name="dstRect">目标矩形</param>
        /// <param name="cropType">裁剪类型</param>
        private static void CalcRect(ref Rectangle srcRect, ref Rectangle dstRect, TLF cropType)
        {
            // Crop keeps dstRect and cuts a centred part of srcRect with the destination's
            // height-to-width ratio; Border keeps srcRect and shrinks dstRect to the source's
            // ratio, centred inside it; other crop types change nothing.
            if (cropType == TLF.Crop)
            {
                // 裁剪：计算源矩形
                Rectangle srcRectTmp;
                var whDeviceScale = (double)dstRect.Height / dstRect.Width;
                if (srcRect.Height * 1.0 / srcRect.Width > whDeviceScale)
                {
                    // Source relatively taller: full width kept, height cut. Example: src 300x600
                    // (w x h), dst 100x100, ratio 1.0; 2.0 > 1.0, so the result is (X, 150, 300,
                    // 300).
                    int width = (int)(srcRect.Width * whDeviceScale);
                    srcRectTmp = new Rectangle(srcRect.X,
                                                (srcRect.Height - width) / 2,
                                                srcRect.Width,
                                                width);
                }
                else
                {
                    // Source wider or equal: full height kept, width cut, held in the variable
                    // named height. Example: src 400x300, dst 100x100 gives ((400-300)/2 = 50, Y,
                    // 300, 300).
                    int height = (int)(srcRect.Height / whDeviceScale);
                    srcRectTmp = new Rectangle((srcRect.Width - height) / 2,
                                                srcRect.Y,
                                                height,
                                                srcRect.Height);
                }
                srcRect = srcRectTmp;
            }
            else if (cropType == TLF.Border)
            {
                // 白边：计算目标矩形
                Rectangle dstRectTmp;
                double whScale = srcRect.Height * 1.0 / srcRect.Width;
                if (whScale > (double)dstRect.Height / dstRect.Width)
                {
                    whScale = (double)dstRect.Height / srcRect.Height;
                    int width = (int)(srcRect.Width * whScale);
                    dstRectTmp = new Rectangle(dstRect.X + (dstRect.Width - width) / 2,
                                               dstRect.Y,
                                               width,
                                               dstRect.Height);
                }
                else
                {
                    // Example: src 400x300 into dst 100x100 at (0,0): scale 100/400 = 0.25, height
                    // 75, result (0, (100-75)/2 = 12, 100, 75).
                    whScale = (double)dstRect.Width / srcRect.Width;
                    int height = (int)(srcRect.Height * whScale);
                    dstRectTmp = new Rectangle(dstRect.X,
                                               dstRect.Y + (dstRect.Height - height) / 2,
                                               dstRect.Width,
                                               height);
                }
                dstRect = dstRectTmp;
            }
        }
        private static void ApplyOrientation(Image srcImage)
        {
            try
            {
                // Presence is checked first because GetPropertyItem raises ArgumentException for
                // an absent tag; orientation values other than the four cases leave the image as
                // it is.
                if (Array.IndexOf(srcImage.PropertyIdList, 0x0112) >= 0)
                {
                    var exifItemOrientation = srcImage.GetPropertyItem(0x0112);
                    if (exifItemOrientation != null)
                    {
                        // Switch the image based on value
                        switch ((CLF)BitConverter.ToInt16(exifItemOrientation.Value, 0))
                        {
                            // Normal, do nothing
                            case CLF.TopLeft:
                                break;
                            // Rotate 180 degrees
                            case CLF.BottomRight:
                                srcImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                break;
                            // Rotate 90 degrees clockwise
                            case CLF.RightTop:
                                srcImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                break;
                            // Rotate 270 degrees clockwise
                            case CLF.LeftBottom:
                                srcImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                break;
                        }
                    }
                }
            }
            catch (ArgumentException ae)
            {
                OUK.I(string.Format(XNF.I(122926), ae.StackTrace), NUK.Warning);
            }
        }
        /// <summary>
        /// Decodes the bytes as UTF-8, trims the characters from GOF.I(1) and parses with a fixed
        /// pattern under the invariant culture; AssumeLocal marks the zone-less result as local. A
        /// mismatch raises FormatException, which calcImageInfo does not catch, so it reaches the
        /// caller's general handler.
        /// </summary>
        private static DateTime ParseExifDate(byte[] mi)
        {
            string result = Encoding.UTF8.GetString(mi).TrimEnd(GOF.I(1));
            // 2006:05:25 11:48:20
            return DateTime.ParseExact(result, XNF.I(123025),
                   CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        }
        public void LoadImageInfo()
        {
            if (base.UF.AD == ZALRELIN.Device.MediaType.Photo && !base.UF.AB)
            {
                try
                {
                    using (var stream = YYJ.HC(((JMF)this).UF.PB(FileOptions.RandomAccess)))
                    {
                        using (var img = Image.FromStream(stream))
                        {
                            calcImageInfo(img);
                        }
                    }
                }
                catch (Exception e)
                {
                    OUK.Z(XNF.I(123072), e);
                    base.UF.AD = ZALRELIN.Device.MediaType.Audio;
                }
            }
        }
        /// <summary>
        /// Size goes to SK, original date to PC, the 0x0132 date to BD, longitude to CM and
        /// latitude to BM. An ArgumentException midway is logged; fields set before it keep their
        /// new values, later ones their old values.
        /// </summary>
        private void calcImageInfo(Image srcImage)
        {
            try
            {
                base.UF.SK = srcImage.Size;
                // get original date
                PropertyItem exifItemOriginalDate;
                if (Array.IndexOf(srcImage.PropertyIdList, 0x9003) >= 0)
                {
                    exifItemOriginalDate = srcImage.GetPropertyItem(0x9003);
                    if (exifItemOriginalDate != null)
                    {
                        base.UF.PC = ParseExifDate(exifItemOriginalDate.Value);
                    }
                }
                // get date
                PropertyItem exifItemDate;
                if (Array.IndexOf(srcImage.PropertyIdList, 0x0132) >= 0)
                {
                    exifItemDate = srcImage.GetPropertyItem(0x0132);
                    if (exifItemDate != null)
                    {
                        base.UF.BD = ParseExifDate(exifItemDate.Value);
                    }
                }

                // The reference letter is read before the coordinate so the sign is known; if the
                // tag is absent it stays '\0' and the value is negated. ToChar reads two bytes, so
                // on a little-endian machine an ASCII letter and a zero byte give that letter.
                char longRef = '\0';
                if (Array.IndexOf(srcImage.PropertyIdList, 0x0003) >= 0)
                {
                    var exifItemLongRef = srcImage.GetPropertyItem(0x0003);
                    if (exifItemLongRef != null)
                    {
                        longRef = BitConverter.ToChar(exifItemLongRef.Value, 0);
                    }
                }
                if (Array.IndexOf(srcImage.PropertyIdList, 0x0004) >= 0)
                {
                    var exifItemLong = srcImage.GetPropertyItem(0x0004);
                    if (exifItemLong != null)
                    {
                        // Degrees, minutes and seconds are three 8-byte rationals at offsets 0, 8
                        // and 16. Example: 121, 30, 36 with 'E' gives (36/60 + 30)/60 + 121 =
                        // 121.51; any other reference gives -121.51.
                        double degree1 = new CUK(exifItemLong.Value).I;
                        double degree2 = new CUK(exifItemLong.Value, 8).I;
                        double degree3 = new CUK(exifItemLong.Value, 16).I;
                        // 经度
                        var _v = ((degree3 / 60.0 + degree2) / 60.0 + degree1) * (!longRef.Equals('E') ? -1 : 1);
                        base.UF.CM = _v;
                    }
                }

                char latRef = '\0';
                if (Array.IndexOf(srcImage.PropertyIdList, 0x0001) >= 0)
                {
                    var exifItemLatRef = srcImage.GetPropertyItem(0x0001);
                    if (exifItemLatRef != null)
                    {
                        latRef = BitConverter.ToChar(exifItemLatRef.Value, 0);
                    }
                }
                if (Array.IndexOf(srcImage.PropertyIdList, 0x0002) >= 0)
                {
                    var exifItemLat = srcImage.GetPropertyItem(0x0002);
                    if (exifItemLat != null)
                    {
                        double degree1 = new CUK(exifItemLat.Value).I;
                        double degree2 = new CUK(exifItemLat.Value, 8).I;
                        double degree3 = new CUK(exifItemLat.Value, 16).I;
                        // 纬度
                        var _v = ((degree3 / 60.0 + degree2) / 60.0 + degree1) * (!latRef.Equals('N') ? -1 : 1);
                        base.UF.BM = _v;
                    }
                }
            }
            catch (ArgumentException ae)
            {
                OUK.I(string.Format(XNF.I(122926), ae.StackTrace), NUK.Warning);
            }
        }

        #endregion
    }
}

/*
 * These image helpers use System.Drawing to merge a background and a foreground, paint white
 * rounded-corner wedges or a bottom strip onto an image, and crop and scale images into square or
 * fixed-ratio thumbnails that are mostly saved as JPEG. The class holds no state, so each method
 * creates a Graphics on its target bitmap, draws, and disposes that Graphics before it returns.
 * The methods that take a ref Image change or replace the caller's image, so the caller should
 * keep no other reference to the old object. GetRoundedRectPath is the one shared helper, and both
 * corner methods build their shapes with it. The thumbnail methods all follow one path: crop the
 * centre of the source to the target aspect ratio, scale the crop to the final size, then encode
 * it with a JPEG quality parameter.
 */
using System;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device.IOS.Common
{
    /// <summary>
    /// The class has no fields, so an instance can be reused for any number of calls.
    /// </summary>
    public class SetImage
    {
        public SetImage ()
        {
        }
        
        ///   <summary>  
        ///   按指定图片宽、高生成图片，可以指定背景图片和前景图片，且背景和前景的不能同时为空
        ///   </summary>  
        /// <param name="width"> 客户端宽度 </param>
        /// <param name="height"> 客户端高度 </param>
        /// <param name="img1"> 背景图片 smallbg.png</param>
        /// <param name="img2">前景图片 back.png</param>
        public System.Drawing.Image UniteImage (int width, int height, System.Drawing.Image img1, System.Drawing.Image img2)
        {
            // The canvas takes the requested client size. Anything drawn past its edges is
            // clipped, and any area that nothing covers stays transparent after Clear.
            Image picture = new Bitmap (width, height);
            //Graphics带有图形的硬盘位图       
            Graphics g = Graphics.FromImage (picture);
            //清除整个绘图面并以透明背景色填充       
            g.Clear (Color.Transparent);
            
            // This copy of img2 is used only to read the key pixel and the foreground's size.
            Bitmap img = new Bitmap (img2);
            System.Drawing.Imaging.ImageAttributes imgAttributes = new System.Drawing.Imaging.ImageAttributes ();
            // img2 must be at least 21 by 21 pixels, or GetPixel throws
            // ArgumentOutOfRangeException. The colour at (20,20) is taken as the foreground's
            // backdrop. Because SetColorKey gets the same low and high value, only that exact
            // colour is drawn as transparent when img2 is drawn with imgAttributes.
            System.Drawing.Color colorkey = img.GetPixel (20, 20);
            imgAttributes.SetColorKey (colorkey, colorkey);
            
            // In portrait (width < height), the background is stretched to the foreground width
            // plus 30. The foreground, drawn at x = 15 at its natural size, then has a 15 px
            // margin on each side.
            if (width < height) {
                //将背景图片(小图)画到主图上       
                g.DrawImage (img1, 0, 0, img2.Width + 30, img1.Height);
                
                //将前景图片(封面图)画到主图上       
                g.DrawImage (img2, new Rectangle (15, 3, img.Width, img.Height), 
                             0, 0, img2.Width, img2.Height, GraphicsUnit.Pixel, imgAttributes);
            }
            
            else {
                // In landscape, the background is drawn 10 px narrower than its own width, and the
                // foreground is stretched to the canvas width minus 40 while keeping its height.
                // For example, width 480 makes it span x = 15 to 455.
                g.DrawImage (img1, 0, 0, img1.Width - 10, img1.Height);
                g.DrawImage (img2, new Rectangle (15, 3, width - 40, img.Height), 
                             0, 0, img2.Width, img2.Height, GraphicsUnit.Pixel, imgAttributes);
            }
            
            //清除绘图面   
            g.Dispose ();
            //返回成功创建的图片   
            return picture;
        }
        
        /// <summary>
        /// 画一个半透明的矩形
        /// </summary>
        public System.Drawing.Image DrawRectangleInPicture (string strimage)
        {
            //加载图片
            Image image;
            // Image.FromFile keeps the file open until the image is disposed. The returned image
            // belongs to the caller, who must dispose it.
            image = Image.FromFile (strimage);
            if (image == null) {
                return null;
            }
            // The strip runs from (10,10) to (Width-10, 30), so a 500 px wide image gives
            // Rectangle(10, 10, 480, 20).
            Point pinit = new Point (10, 10); //初始位置
            Point pfin = new Point (image.Width - 10, 30); //结束位置 
            Color clearcolor = Color.White;
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage (image);
            //设置高质量插值法
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            //设置高质量,低速度呈现平滑程度
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            //设置合成图像的质量
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            Brush b = new SolidBrush (clearcolor);
            Pen p = new Pen (b);
            /*画出一个矩形(X坐标，Y坐标，宽度，高度)－－－这里指填充图片*/
            int i = 0;
            // The corner radius is the larger side divided by 10 with integer division, so 500x300
            // gives 50.
            if (image.Width > image.Height) {
                i = image.Width;
            }
            else {
                i = image.Height;
            }
            Rectangle recta = new Rectangle (pinit.X, pinit.Y, 
                                            Math.Abs (pinit.X - pfin.X), Math.Abs (pinit.Y - pfin.Y));
            // The wedges are sized from the radius and are not fitted to the strip. For 500x300
            // the diameter is 100, far more than the strip's 20 px height.
            System.Drawing.Drawing2D.GraphicsPath path = 
                GetRoundedRectPath (recta, (int)(i / 10));
            // The wedge outlines are drawn with a 1 px white pen before the clip is set, so the
            // outline itself is not clipped.
            g.DrawPath (p, path);
            // Every later draw on g is limited to the inside of the four corner wedges.
            g.Clip = new Region (path);
            g.DrawImage (image, 0, 0, image.Width, image.Height);
            g.Dispose ();
            return image;
        }
        
        
        /// <summary>
        /// The ref parameter is never reassigned here, so the caller keeps the same image object,
        /// now with its four corners painted white.
        /// </summary>
        public void CreateRoundedCorner(ref Image sSrcFileImg)
        {
            Graphics g = Graphics.FromImage(sSrcFileImg);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            Rectangle recta = new Rectangle (0, 0, sSrcFileImg.Width, sSrcFileImg.Height);
            int e = 0;
            // The radius comes from the larger side, e.g. 400x300 gives e = 400 and a radius of 40
            // (diameter 80).
            if (sSrcFileImg.Width > sSrcFileImg.Height) {
                e = sSrcFileImg.Width;
            }
            else {
                e = sSrcFileImg.Height;
            }
            System.Drawing.Drawing2D.GraphicsPath path = 
                GetRoundedRectPath (recta, (int)(e / 10));
            
            //perform drawing            
            Brush b = new SolidBrush (Color.White);
            g.DrawPath (new Pen(b), path);
            // Filling the wedges between each arc and its corner point turns the image's corners
            // white, which looks like rounded corners on a white background.
            g.FillPath (b, path);
            
            g.Dispose();
        }       
        #region rounded corner helper function
        /// <summary>
        /// The path is four separate closed figures, one per corner, and each is the wedge between
        /// a quarter circle of the given radius and the rectangle's corner point. It is not one
        /// rounded-rectangle outline, so filling it paints only the corners.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath GetRoundedRectPath (Rectangle rect, int radius)
        {
            int diameter = radius * 2;
            System.Drawing.Drawing2D.GraphicsPath path = 
                new System.Drawing.Drawing2D.GraphicsPath ();

            // top left corner
            path.StartFigure ();
            // The arc runs from 180 to 270 degrees on a diameter-sized ellipse at the top-left, so
            // it starts at (Left, Top+radius) and ends at (Left+radius, Top).
            path.AddArc (rect.Left, rect.Top, diameter, diameter, 180, 90);
            // AddLine joins the arc's end to (Left, Top), then runs down to the arc's start, which
            // closes the wedge at the corner point.
            path.AddLine (rect.Left, rect.Top, rect.Left, rect.Top + radius);
            path.CloseFigure ();

            // top right corner
            path.StartFigure ();
            // The same pattern repeats at each corner. The arc's start angle (270, 90, 0) chooses
            // which quarter of the ellipse lies against that corner.
            path.AddArc (rect.Right - diameter, rect.Top, diameter, diameter, 270, 90);
            path.AddLine (rect.Right, rect.Top, rect.Right - radius, rect.Top);
            path.CloseFigure ();

            // bottom left corner
            path.StartFigure ();
            path.AddArc (rect.Left, rect.Bottom - diameter, diameter, diameter, 90, 90);
            path.AddLine (rect.Left, rect.Bottom - radius, rect.Left, rect.Bottom);
            path.CloseFigure ();

            // bottom right corner
            path.StartFigure ();
            path.AddArc (rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0, 90);
            path.AddLine (rect.Right - radius, rect.Bottom, rect.Right, rect.Bottom);
            path.CloseFigure ();

            // GraphicsPath is IDisposable, and the caller owns the returned path.
            return path;
        }
        #endregion
        /// <summary>
        /// 生成水印图片(iPOD)
        /// </summary>
        /// <param name="sSrcFilePath">图片资源文件存储物理路径</param>
        /// <param name="sDstFilePath">目标水印图片存储物理路径</param>
        public void CreateWatermark (string sSrcFilePath, string sDstFilePath)
        {
            // The source file is only read. The result is written as JPEG to sSrcFileImg's
            // destination, and because FromFile holds the source open until Dispose, sDstFilePath
            // must be a different file.
            Image sSrcFileImg = System.Drawing.Image.FromFile (sSrcFilePath);
            Graphics g = Graphics.FromImage (sSrcFileImg);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            // The strip covers the bottom 10 px, 5 px in from each side. For a 200x100 image that
            // is Rectangle(5, 90, 190, 10), painted solid white.
            Brush b = new SolidBrush (Color.FromArgb (255, 255, 255));
            // The strip covers the bottom 10 px, 5 px in from each side.
            Rectangle rect1 = new Rectangle (5, sSrcFileImg.Height - 10, sSrcFileImg.Width - 10, 10);
            g.DrawRectangle (new Pen (b), rect1);
            g.FillRectangle (b, rect1);
            g.DrawImage (sSrcFileImg, 0, 0, sSrcFileImg.Width, sSrcFileImg.Height);
            sSrcFileImg.Save (sDstFilePath, 
                System.Drawing.Imaging.ImageFormat.Jpeg);
            sSrcFileImg.Dispose ();
        }
        
        /// <summary>
        ///  正方形
        /// </summary>
        /// <param name="postedImg">System.Drawing.Image对象，用于保存服务器的图片</param>
        /// <param name="width"> 待考虑需要存储图片的宽度 </param>
        /// <param name="height"> 同上，高度</param>
        /// <param name="quality"> 图片压缩比例</param>
        public void CutThumForSquare (ref Image postedImg, int width, int height, int quality)
        {
            //如果原始图片在此范围内，则执行下列代码
            if (postedImg.Width <= width && postedImg.Height <= height) {
            }
            else {
                // Only an image larger than the bounds on either side gets here. Otherwise the
                // caller's image is left as it is.
                int originalWidth = postedImg.Width;
                int originalHeight = postedImg.Height;
                
                #region 如果原图片长宽不相等，则截取一个正方形部分
                // A non-square source is centre-cropped to a square on its shorter side. For
                // 800x600 the crop is (100, 0, 600, 600).
                if (originalWidth != originalHeight) {
                    Image newImage = null;
                    Graphics g = null;
                    if (originalWidth > originalHeight) {
                        newImage = new Bitmap (originalHeight, originalHeight);
                        g = Graphics.FromImage (newImage);
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        Rectangle r = new Rectangle ((originalWidth - originalHeight) / 2, 0, originalHeight, originalHeight);
                        Rectangle r1 = new Rectangle (0, 0, originalHeight, originalHeight);
                        g.DrawImage (postedImg, r1, r, GraphicsUnit.Pixel);
                        // The old image is disposed and replaced by a clone, because newImage
                        // itself is disposed once the crop is done.
                        postedImg.Dispose ();
                        postedImg = (Image)newImage.Clone ();
                        //原始文件高度变为裁切后的正方形文件高度
                        originalWidth = originalHeight;
                    }
                    else {
                        // For a portrait source such as 600x800, the crop is (0, 100, 600, 600).
                        newImage = new Bitmap (originalWidth, originalWidth);
                        g = Graphics.FromImage (newImage);
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        Rectangle r = new Rectangle (0, (originalHeight - originalWidth) / 2, originalWidth, originalWidth);
                        Rectangle r1 = new Rectangle (0, 0, originalWidth, originalWidth);
                        g.DrawImage (postedImg, r1, r, GraphicsUnit.Pixel);
                        postedImg.Dispose ();
                        postedImg = (Image)newImage.Clone ();
                        //原始文件高度变为裁切后的正方形文件高度
                        originalHeight = originalWidth;
                    }

                    g.Dispose();
                    newImage.Dispose();
                }
                #endregion
                
                // The square crop is scaled to width by height, so it is stretched when they
                // differ. For example, a 600x600 crop becomes 120x90.
                Image thum = new Bitmap (width, height);
                Graphics g1 = Graphics.FromImage (thum);
                g1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                // The drawn image covers the whole canvas, so HotPink shows only through
                // transparent or semi-transparent source pixels.
                g1.Clear (System.Drawing.Color.HotPink);
                g1.DrawImage (postedImg, new Rectangle (0, 0, width, height), new Rectangle (0, 0, originalWidth, originalHeight), GraphicsUnit.Pixel);
                System.Drawing.Imaging.ImageCodecInfo[] infos = 
                    System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders ();
                System.Drawing.Imaging.ImageCodecInfo ece = null;
                // The loop keeps the last encoder in the list whose MIME type matches any of the
                // four types, not the first.
                foreach (System.Drawing.Imaging.ImageCodecInfo oInfo in infos) {
                    if (oInfo.MimeType == "image/jpeg" || 
                        oInfo.MimeType == "image/bmp" || 
                        oInfo.MimeType == "image/png" || 
                        oInfo.MimeType == "image/gif")
                        ece = oInfo;
                }
                System.Drawing.Imaging.EncoderParameters eParams = 
                    new System.Drawing.Imaging.EncoderParameters (1);
                eParams.Param [0] = 
                    new System.Drawing.Imaging.EncoderParameter (
			System.Drawing.Imaging.Encoder.Quality, (long)quality);
                eParams.Dispose();
                g1.Dispose();
                // The image held in postedImg is disposed here and replaced by the thumbnail. Any
                // other reference to the old image must not be used afterwards.
                postedImg.Dispose();
                postedImg = thum;
            }
        }
        
        /// <summary>
        /// 剪裁图片
        /// </summary>
        public void CutForSquare (Stream fromFile, string fileSaveUrl, int side, int quality)
        {
            // The target folder is created when it is missing, so Save does not fail for want of a
            // directory.
            string folderPath = Path.GetDirectoryName (fileSaveUrl);
            if (System.IO.Directory.Exists (folderPath) == false)//如果不存在就创建file文件夹 
            {
                System.IO.DirectoryInfo dir = System.IO.Directory.CreateDirectory (folderPath);
            }
            Image postedImg;
            Image newImage;
            Stream ioStream;
            Graphics g; 
            ioStream = fromFile;
            // Image.FromStream is called with validation turned on. The stream is neither closed
            // nor disposed here, so the caller still owns it.
            postedImg = Image.FromStream(ioStream, true);

            // An image that already fits is re-encoded as JPEG at the default quality, and the
            // quality argument is ignored.
            if (postedImg.Width <= side && postedImg.Height <= side)
            {
                postedImg.Save(fileSaveUrl, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            else
            {
                int originalWidth = postedImg.Width;
                int originalHeight = postedImg.Height;

                #region 如果原图片长宽不相等，则截取一个正方形大小的部分，多余的切掉
                if (originalWidth != originalHeight)
                {
                    newImage = null;
                    g = null;
                    if (originalWidth > originalHeight)
                    {
                        newImage = new Bitmap(originalHeight, originalHeight);
                        g = Graphics.FromImage(newImage);
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        // A landscape source is cropped to its centred square, e.g. 1200x800 gives
                        // the crop (200, 0, 800, 800).
                        Rectangle r = new Rectangle((originalWidth - originalHeight) / 2, 0, originalHeight, originalHeight);
                        Rectangle r1 = new Rectangle(0, 0, originalHeight, originalHeight);
                        g.DrawImage(postedImg, r1, r, GraphicsUnit.Pixel);
                        //原始文件高度变为裁切后的正方形文件高度
                        originalWidth = originalHeight;
                    }
                    else
                    {
                        newImage = new Bitmap(originalWidth, originalWidth);
                        g = Graphics.FromImage(newImage);
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        Rectangle r = new Rectangle(0, (originalHeight - originalWidth) / 2, originalWidth, originalWidth);
                        Rectangle r1 = new Rectangle(0, 0, originalWidth, originalWidth);
                        g.DrawImage(postedImg, r1, r, GraphicsUnit.Pixel);
                        //原始文件高度变为裁切后的正方形文件高度
                        originalHeight = originalWidth;
                    }

                    // The crop is cloned into postedImg before newImage is disposed, so the
                    // scaling below reads the square crop.
                    postedImg = (Image)newImage.Clone();
                    //Use the generated object as the input object is input to the process below
                    g.Dispose();
                    newImage.Dispose();
                }
                #endregion

                // The thumbnail is always side by side on white. For example, an 800x800 crop with
                // side 200 is scaled down by a factor of 4.
                Image thum = new Bitmap(side, side);
                g = Graphics.FromImage(thum);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.Clear(Color.White);
                g.DrawImage(postedImg, new Rectangle(0, 0, side, side), new Rectangle(0, 0, originalWidth, originalHeight), GraphicsUnit.Pixel);
                System.Drawing.Imaging.ImageCodecInfo[] infors = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                System.Drawing.Imaging.ImageCodecInfo ece = null;
                foreach (System.Drawing.Imaging.ImageCodecInfo oInfo in infors)
                {
                    // Only a JPEG encoder is accepted, and the last one found wins.
                    if (oInfo.MimeType == "image/jpeg") ece = oInfo;
                }
                System.Drawing.Imaging.EncoderParameters eParams = new System.Drawing.Imaging.EncoderParameters(1);
                // The JPEG quality is set from quality, which the encoder expects in the range 0
                // to 100.
                eParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                thum.Save(fileSaveUrl, ece, eParams);
                eParams.Dispose();
                g.Dispose();
                thum.Dispose();
                postedImg.Dispose();
            }
        }

        /// <summary>
        /// 剪裁图片
        /// </summary>
        /// <param name="fileSaveUrl">图片文件路径</param>
        /// <param name="maxWidth">最大宽度</param>
        /// <param name="maxHeight">最大高度</param>
        /// <param name="quality">压缩比率(通常是：100)</param>
        public void CutForCustom(Stream postedFile, string fileSaveUrl, int maxWidth, int maxHeight, int quality)
        {
            
            // The whole stream is decoded with validation. The stream stays open, since only
            // postedImg is disposed at the end.
            System.Drawing.Image postedImg = System.Drawing.Image.FromStream(postedFile, true);

            //如果原始图片在此范围内，则执行下列代码
            if (postedImg.Width <= maxWidth && postedImg.Height <= maxHeight)
            {
                // An image within both bounds is re-encoded as JPEG at the default quality,
                // without cropping or scaling.
                postedImg.Save(fileSaveUrl, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            else
            {
                // hybrid is the target aspect ratio and current is the source's. Comparing them
                // decides whether the height or the width gets cropped.
                double hybrid = ((double)maxWidth / (double)maxHeight);//比例，判断原始图片按这个比例能截取的最大符合要求的图片
                double current = ((double)postedImg.Width / (double)postedImg.Height);//比例

                //比例相等，不剪裁
                if (hybrid == current)
                {
                    // This branch runs only when the ratios are exactly equal as doubles, e.g.
                    // 1000x500 with max 200x100 (both 2.0). The image is then scaled straight to
                    // the maximum size with no crop.
                    Image newThum = new Bitmap(maxWidth, maxHeight);
                    Graphics newG = Graphics.FromImage(newThum);
                    newG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    newG.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    //设置背景色为白色
                    newG.Clear(Color.White);
                    newG.DrawImage(postedImg, new Rectangle(0, 0, maxWidth, maxHeight), new Rectangle(0, 0, postedImg.Width, postedImg.Height), GraphicsUnit.Pixel);

                    //I think, only JPG/JPEG is the right format.
                    newThum.Save(fileSaveUrl, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                else
                {
                    Image initThum = null;
                    Graphics initG = null;
                    //设定原始图片需要截取的部分
                    Rectangle rect2 = new Rectangle(0, 0, 0, 0);
                    Rectangle rect3 = new Rectangle(0, 0, 0, 0);

                    //如果实际比值大于需求比值
                    if (hybrid > current)
                    {
                        //高度需要被裁剪，宽度保持不动
                        initThum = new Bitmap(postedImg.Width, (int)Math.Floor((postedImg.Width / hybrid)));
                        // The target is wider than the source, so the full width is kept and a
                        // centred band of height is cut. For 400x400 with max 200x100, hybrid = 2,
                        // the band is floor(400/2) = 200 high, and it starts at Y = 100.
                        initG = Graphics.FromImage(initThum);
                        //开始：宽度不变，高度从0开始截取
                        rect2.X = 0;
                        rect2.Y = (int)Math.Floor(((double)postedImg.Height - ((double)postedImg.Width / hybrid)) / 2);
                        rect2.Width = postedImg.Width;
                        rect2.Height = (int)Math.Floor((postedImg.Width / hybrid));

                        //结束：画出宽高
                        rect3.X = 0;
                        rect3.Y = 0;
                        //目标宽度
                        rect3.Width = postedImg.Width;
                        //目标高度
                        rect3.Height = (int)Math.Floor((postedImg.Width / hybrid));
                    }
                    else
                    {
                        //高度保持不动，宽度被剪裁
                        initThum = new Bitmap((int)Math.Floor(postedImg.Height * hybrid), postedImg.Height);
                        // The source is wider than the target, so the full height is kept and a
                        // centred band of width is cut. For 900x300 with max 200x100, the band is
                        // floor(300*2) = 600 wide, and it starts at X = 150.
                        initG = Graphics.FromImage(initThum);
                        //开始：高度不变，宽度从0开始截取
                        rect2.X = (int)Math.Floor(((double)postedImg.Width - ((double)postedImg.Height * hybrid)) / 2);
                        rect2.Y = 0;
                        rect2.Width = (int)Math.Floor((postedImg.Height * hybrid));
                        rect2.Height = postedImg.Height;

                        //结束：画出宽高
                        rect3.X = 0;
                        rect3.Y = 0;
                        rect3.Width = (int)Math.Floor((postedImg.Height * hybrid));
                        rect3.Height = postedImg.Height;
                    }
                    initG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    initG.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    //画出初步的图形，注意rect2和rect3的区别
                    initG.DrawImage(postedImg, rect3, rect2, GraphicsUnit.Pixel);

                    // The crop already has the target ratio, so scaling it to maxWidth by
                    // maxHeight does not distort it. For example, a 600x300 crop becomes 200x100.
                    Image finalThumg = new Bitmap(maxWidth, maxHeight);
                    Graphics finalG = Graphics.FromImage(finalThumg);
                    finalG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    finalG.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    //设置背景色为白色
                    finalG.Clear(Color.White);
                    finalG.DrawImage(initThum, new Rectangle(0, 0, maxWidth, maxHeight), new Rectangle(0, 0, initThum.Width, initThum.Height), GraphicsUnit.Pixel);

                    //编码格式以及质量参数设定，只有Jpeg能设置质量参数
                    System.Drawing.Imaging.ImageCodecInfo[] callinfo = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                    // The last JPEG encoder in the list is used, so the quality parameter can be
                    // applied.
                    System.Drawing.Imaging.ImageCodecInfo bece = null;
                    foreach (System.Drawing.Imaging.ImageCodecInfo callouto in callinfo)
                    {
                        if (callouto.MimeType == "image/jpeg") bece = callouto;
                    }
                    System.Drawing.Imaging.EncoderParameters eParams = new System.Drawing.Imaging.EncoderParameters(1);
                    eParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                    //I think, only JPG/JPEG is the right format.
                    finalThumg.Save(fileSaveUrl, bece, eParams);

                    // The temporary bitmaps and graphics are freed only on this cropping path. The
                    // equal-ratio path keeps newThum and newG.
                    finalG.Dispose();
                    finalThumg.Dispose();
                    initG.Dispose();
                    initThum.Dispose();
                }
            }
            // The decoded source is disposed on every path, whether it was saved directly, scaled,
            // or cropped.
            postedImg.Dispose();   
        }
    }
}

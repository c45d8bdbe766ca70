/*
 * Uploads one photo to an iOS device through its file service. OnWork picks a remote path and
 * buffers the source. It then either copies the bytes unchanged or, for a user photo that is
 * neither HEIF nor raw, renders every thumbnail format the owning folder writes, one block after
 * another, and ends with a ThumbsInfo index. FixImageExif sets the isheifFile and israwFile flags
 * that OnWork reads, so it must run first for those sources to be copied rather than rendered; it
 * also fills resolution, orientation, times and GPS position from EXIF tags. CalcClipRect and the
 * ThumbFormat geometry decide how each thumbnail is cropped or letterboxed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Base.Photos;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Serialization;
using ZALRELIN.Conversion;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS.Photos {
    internal class PhotoUploadTask : UploadTransactionTask {
        /// <summary>
        /// Directory for DestPath; on iOS 7 and later the bytes go under UPLOAD_PHOTO_DIR instead,
        /// but DestPath still records this thumb-style name.
        /// </summary>
        private const string UPLOAD_THUMB_DIR = "Photos/Thumbs/";
        private const string UPLOAD_PHOTO_DIR = "/Airlock/Photo/";
        /// <summary>
        /// The live photo's video is stored here as UID plus .MOV.
        /// </summary>
        private const string UPLOAD_LIVEVIDEO_DIR = "/Airlock/Photo/IrisVideo/";
        /// <summary>
        /// Both are set from the source extension by FixImageExif; while either is true, OnWork
        /// copies the source as-is instead of building thumbnails.
        /// </summary>
        private bool isheifFile = false;
        private bool israwFile = false;

        /// <summary>
        /// The base gets no second item and always SyncItemAction.Add; media becomes DataItem and
        /// uid becomes ItemId, which Photo and UID cast back.
        /// </summary>
        public PhotoUploadTask(string uid, IOS.Photo media, IFileProvider source, SyncCompletedHandler completed, object userState)
            : base(uid, media, null, source, completed, userState, null, SyncItemAction.Add) {

        }

        public Photo Photo {
            get { return (Photo)DataItem; }
        }

        public string UID {
            get { return (string)ItemId; }
        }

        /// <summary>
        /// Uploads only when a device is attached, otherwise result stays false; base.OnWork runs
        /// in both cases after the upload attempt.
        /// </summary>
        protected override bool OnWork(object workUserState) {
            bool result = false;


            if (device != null) {
                // Major version 7 or later sends the bytes to UPLOAD_PHOTO_DIR + UID, with no
                // extension.
                bool IOS7 = device.Info.ProductVersion.Major >= 7;
                AFCFileService fs = (AFCFileService)device.FileService;

                // Example: a user photo with UID A1 gets Photos/Thumbs/A1.mthmb, while a raw photo
                // keeps its own extension after the UID.
                if (!israwFile && !isheifFile && this.Photo.MediaType == MediaType.UserPhoto) {
                    DestPath = UPLOAD_THUMB_DIR + UID + ".mthmb";
                } else {
                    DestPath = UPLOAD_THUMB_DIR + UID + "." + Photo.Extension;
                }
                string destpath = DestPath;
                if (IOS7)
                    destpath = UPLOAD_PHOTO_DIR + UID;

                // The source is opened for random access because thumbnail rendering decodes it
                // and then seeks back to copy or reread it.
                using (Stream sourcestream = FullBufferedStream.Buffered(Source.OpenRead(System.IO.FileOptions.RandomAccess))) {
                    // An empty source fails with "Zero file" before any remote file is created.
                    if (sourcestream.Length == 0) {
                        result = false;
                        ErrorText = "Zero file";
                    } else {
                        using (Stream deststream = fs.Create(destpath)) {
                            if (!israwFile && !isheifFile && this.Photo.MediaType == MediaType.UserPhoto) {
                                result = UploadThumbs(sourcestream, deststream);
                            } else {
                                result = UploadFile(sourcestream, deststream);
                            }
                            if (!result) {
                                Loger.WriteLine($"Source path is:{Source.GetFullFileName()}, Dest path is: {destpath}", LogLevel.Error);
                            }
                        }
                    }
                }
            }
            base.OnWork(workUserState);

            return result;
        }

        /// <summary>
        /// Returns false without contacting the device when the photo is not a live photo;
        /// otherwise the result of the PutFile task.
        /// </summary>
        bool UploadLivePhotoVideo(PhotoUploadTask uploadTask, IFileProvider sourcevideo) {
            bool result = false;

            if (uploadTask.Photo.IsLivePhoto) {
                string remotepath = System.IO.UnixPath.Combine(UPLOAD_LIVEVIDEO_DIR, uploadTask.Photo.UID + ".MOV");
                result = ExecuteTask(device.FileService.PutFile(remotepath, sourcevideo, null, null));
            }
            return result;
        }

        /// <summary>
        /// The path OnWork takes for HEIF, raw and non-user-photo sources: a plain byte copy.
        /// </summary>
        private bool UploadFile(Stream sourceStream, Stream destStream) {
            return CopyStream(sourceStream, destStream);
        }

        /// <summary>
        /// Writes one block per format in WriteThumbFormats order. offset is the running byte
        /// count, so each ThumbNode records where its block starts; the ThumbsInfo trailer is
        /// appended last. Returns false only when no image was decoded.
        /// </summary>
        private bool UploadThumbs(Stream sourceStream, Stream destStream, Image uploadImage) {
            if (uploadImage != null) {
                var twl = Photo.Folder.Owner.WriteThumbFormats;
                ThumbsInfo thumbsInfo = new ThumbsInfo(twl.Count);
                long offset = 0;
                int i = 0;

                foreach (ThumbFormat thumbFormat in twl) {
                    ThumbNode thumbNode = new ThumbNode();
                    // The original bytes are copied instead of rendered in three cases: a
                    // separate-file format that has a zero dimension or is larger than the image,
                    // any non-Windows run, or an animated image. Example: a 1024x768 separate-file
                    // format with an 800x600 image takes the copy path.
                    if (thumbFormat.separateFile && (thumbFormat.width == 0 || thumbFormat.height == 0 || uploadImage.Width < thumbFormat.width || uploadImage.Height < thumbFormat.height)
                            || !OSUtils.IsWindows
                            || IsAnimationImage(uploadImage)
                        ) {
                        // Rewound so that a second copied format gets the whole source too.
                        sourceStream.Position = 0;
                        CopyStream(sourceStream, destStream);
                        thumbNode.id = thumbFormat.id;
                        // A copied original is recorded at the current offset with the full source
                        // length.
                        thumbNode.offset = (uint)offset;
                        thumbNode.size = (uint)sourceStream.Length;
                        offset += thumbNode.size;
                    } else {
                        // sourceRect starts as the whole image. targetRect's position is zeroed
                        // because only its size is used, for the bitmap and the crop.
                        Rectangle sourceRect = new Rectangle(0, 0, uploadImage.Width, uploadImage.Height);
                        Rectangle targetRect = ImageUtils.ImageRectangleFromSizeMode(thumbFormat.sizeMode, new Rectangle(Point.Empty, thumbFormat.PreferredSize), uploadImage.Size);
                        targetRect.X = 0;
                        targetRect.Y = 0;
                        using (Bitmap ib = new Bitmap(targetRect.Width, targetRect.Height, thumbFormat.PixelFormat)) {
                            // cropRect places the picture past the inset and border. CalcClipRect
                            // then narrows the source in crop mode or the destination in in-fill
                            // mode.
                            Rectangle cropRect = thumbFormat.GetCropRect(targetRect.Size);
                            CalcClipRect(ref sourceRect, ref cropRect, thumbFormat.sizeMode);
                            using (Graphics g = Graphics.FromImage(ib)) {
                                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                                // The background colour fills any letterbox area that in-fill
                                // scaling leaves.
                                g.Clear(thumbFormat.BackColor);
                                // Each nonzero border side adds a strip near that edge of the
                                // block, and all strips are filled black in one call.
                                if (thumbFormat.border != Padding.Empty) {
                                    List<Rectangle> borderRect = new List<Rectangle>();
                                    if (thumbFormat.border.Left != 0) {
                                        borderRect.Add(new Rectangle(0, 0, thumbFormat.border.Left, thumbFormat.BlockHeight));
                                    }

                                    if (thumbFormat.border.Top != 0) {
                                        borderRect.Add(new Rectangle(0, 0, thumbFormat.BlockWidth, thumbFormat.border.Top));
                                    }

                                    if (thumbFormat.border.Right != 0) {
                                        borderRect.Add(new Rectangle(thumbFormat.BlockWidth - thumbFormat.border.Right, thumbFormat.border.Right, thumbFormat.border.Left, thumbFormat.BlockHeight));
                                    }

                                    if (thumbFormat.border.Bottom != 0) {
                                        borderRect.Add(new Rectangle(0, thumbFormat.BlockHeight - thumbFormat.border.Bottom, thumbFormat.BlockWidth, thumbFormat.border.Bottom));
                                    }

                                    g.FillRectangles(Brushes.Black, borderRect.ToArray());
                                }
                                g.DrawImage(uploadImage, cropRect, sourceRect, GraphicsUnit.Pixel);
                            }
                            // Progress is reported twice per rendered format: after drawing and
                            // after encoding.
                            OnStepChanged(0.5);
                            // BMP formats are written as bare pixel rows of exactly
                            // BlockImageLength bytes, with no file header.
                            if (thumbFormat.ImageFormat == ImageFormat.Bmp) {
                                byte[] bdate = new byte[thumbFormat.BlockImageLength];
                                unsafe {
                                    fixed (byte* p = bdate) {
                                        BitmapData bitmapData;
                                        // When the bitmap already has the target format, LockBits
                                        // with UserInputBuffer fills bdate directly, using the
                                        // format's unpadded Stride.
                                        if (ib.PixelFormat == thumbFormat.PixelFormat) {
                                            bitmapData = new BitmapData();
                                            bitmapData.Width = targetRect.Width;
                                            bitmapData.Height = targetRect.Height;
                                            bitmapData.PixelFormat = thumbFormat.PixelFormat;
                                            bitmapData.Stride = thumbFormat.Stride;
                                            bitmapData.Scan0 = (IntPtr)p;
                                            bitmapData = ib.LockBits(targetRect, ImageLockMode.ReadOnly | ImageLockMode.UserInputBuffer, thumbFormat.PixelFormat, bitmapData);
                                        } else if (ib.PixelFormat == PixelFormat.Format32bppRgb || ib.PixelFormat == PixelFormat.Format32bppArgb) {
                                            bitmapData = ib.LockBits(targetRect, ImageLockMode.ReadOnly, ib.PixelFormat);
                                            int s32 = Math.Abs(bitmapData.Stride);
                                            int d16 = Math.Abs(thumbFormat.Stride);
                                            uint* ps32 = (uint*)bitmapData.Scan0;
                                            ushort* pd16 = (ushort*)p;
                                            for (int h = 0; h < bitmapData.Height; h++) {
                                                for (int w = 0; w < bitmapData.Width; w++) {
                                                    uint c32 = ps32[w];
                                                    uint b = (c32 >> 16) & 0xFF;
                                                    uint g = (c32 >> 8) & 0xFF;
                                                    ushort c16 = (ushort)((c32 & 0xFF) << 7 & 0x7C00 | g << 2 & 0x3E0 | b >> 3 & 0x1F);
                                                    pd16[w] = c16;
                                                }
                                                // Rows advance by their own byte strides, so any
                                                // padding in the locked bitmap is skipped; both
                                                // strides are taken as absolute values.
                                                ps32 = (uint*)((byte*)ps32 + s32);
                                                pd16 = (ushort*)((byte*)pd16 + d16);
                                            }
                                        } else {
                                            bitmapData = null;
                                        }
                                        if (bitmapData != null) {
                                            destStream.Write(bdate, 0, bdate.Length);
                                            ib.UnlockBits(bitmapData);
                                        }
                                        // A BMP block is recorded at the running offset with the
                                        // fixed block length.
                                        thumbNode.offset = (uint)offset;
                                        thumbNode.size = (uint)thumbFormat.BlockImageLength;
                                        offset += bdate.Length;
                                    }
                                }
                            } else if (thumbFormat.ImageFormat == ImageFormat.Jpeg) {
                                // Only separate-file JPEGs carry the source's EXIF properties.
                                if (thumbFormat.separateFile) {
                                    CopyExif(uploadImage, ib);
                                }
                                // JPEG output varies in size, so the length is measured from the
                                // destination position before and after Save.
                                long curOffset = destStream.Position;
                                ib.Save(destStream, thumbFormat.ImageFormat);
                                thumbNode.offset = (uint)offset;
                                thumbNode.size = (uint)(destStream.Position - curOffset);
                                offset += thumbNode.size;
                            }
                            OnStepChanged(0.5);
                        }

                        thumbNode.id = thumbFormat.id;
                    }
                    // Node slots are filled in the same order as the formats, so node i describes
                    // block i.
                    thumbsInfo.ThumbNodes[i] = thumbNode;
                    i++;
                }

                // The trailer stores the total block bytes as its own start, and FileSize adds the
                // trailer size. Example: blocks of 10000 and 2500 bytes with two nodes give Offset
                // 12500 and FileSize 12500 + 76 = 12576.
                thumbsInfo.Offset = (int)offset;
                thumbsInfo.FileSize = (int)(offset + thumbsInfo.Size);
                long cur = destStream.Position;
                thumbsInfo.Write(destStream);
                long newoffset = destStream.Position - cur;
                offset += newoffset;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for a GIF whose time-dimension frame count is above zero. Any exception
        /// from the query is swallowed and gives false.
        /// </summary>
        private bool IsAnimationImage(Image image) {
            bool result = false;
            try {
                if (image.RawFormat == ImageFormat.Gif) {
                    result = image.GetFrameCount(FrameDimension.Time) > 0;
                }
            } catch {
            }

            return result;
        }

        /// <summary>
        /// Copies property items one at a time. The first failure silently stops the copy and keeps
        /// the items already set.
        /// </summary>
        private void CopyExif(Image sourceImage, Image destImage) {
            try {
                foreach (var propertyItem in sourceImage.PropertyItems) {
                    destImage.SetPropertyItem(propertyItem);
                }
            } catch { }
        }

        /// <summary>
        /// The HEIF decoder is tried first. If it returns null, the stream is rewound so GDI+ reads
        /// from the start. On Windows without validation, the three-argument overload turns off
        /// both embedded colour management and image-data validation; otherwise the default
        /// overload is used.
        /// </summary>
        private Image ImageFromStream(Stream stream, bool validationImageData) {
            Image image = HEIF.ImageFromStream(stream, Source.GetFileName());
            if (image == null) {
                stream.Position = 0;
                if (OSUtils.IsWindows && !validationImageData) {
                    image = Image.FromStream(stream, false, false);
                } else {
                    image = Image.FromStream(stream);
                }
            }

            return image;
        }

        /// <summary>
        /// Decodes the image, then rewinds to the saved position so a copied original starts where
        /// the source did. The finally block restores that position again on success or exception,
        /// and any exception is logged and reported as false. The decoded image is disposed once
        /// rendering returns.
        /// </summary>
        private bool UploadThumbs(Stream sourceStream, Stream destStream) {
            long curpos = sourceStream.Position;
            try {
                using (Image uploadImage = ImageFromStream(sourceStream, true)) {
                    sourceStream.Position = curpos;
                    return UploadThumbs(sourceStream, destStream, uploadImage);
                }
            } catch (Exception e) {
                Loger.Write("UploadThumbs Exception", e);
                return false;
            } finally {
                sourceStream.Position = curpos;
            }
        }

        /// <summary>
        /// Changes one rectangle in place. KeepAspectCrop shrinks sourceRect to a centred region
        /// with the target's aspect; KeepAspectInFill shrinks targetRect to a centred area with the
        /// source's aspect. Any other mode, KeepAspectOutFill included, leaves both unchanged.
        /// </summary>
        private static void CalcClipRect(ref Rectangle sourceRect, ref Rectangle targetRect, StretchSizeMode sizeMode) {
            switch (sizeMode) {
                // Example: source 400x300, target 100x100 gives aspect 1; 0.75 is not greater, so
                // w = 300 and sourceRect becomes (50, 0, 300, 300).
                case StretchSizeMode.KeepAspectCrop: {
                        double targetAspect = (double)targetRect.Height / (double)targetRect.Width;
                        Rectangle rect;
                        if (((double)sourceRect.Height / (double)sourceRect.Width) > targetAspect) {//缩放高度，裁剪下翻
                            int h = (int)(sourceRect.Width * targetAspect);
                            rect = new Rectangle(sourceRect.X, (sourceRect.Height - h) / 2, sourceRect.Width, h);
                        } else {//缩放宽度，裁剪两边
                            int w = (int)(sourceRect.Height / targetAspect);
                            rect = new Rectangle((sourceRect.Width - w) / 2, sourceRect.Y, w, sourceRect.Height);
                        }
                        sourceRect = rect;
                        break;
                    }
                // Example: source 400x300, target (2, 2, 100, 100); 0.75 < 1, so ratio = 0.25, h =
                // 75 and targetRect becomes (2, 14, 100, 75), because integer division makes 25/2
                // equal 12.
                case StretchSizeMode.KeepAspectInFill: {
                        double sourceAspect = (double)sourceRect.Height / (double)sourceRect.Width;
                        Rectangle rect;
                        if (sourceAspect > ((double)targetRect.Height / (double)targetRect.Width)) {//缩放高度，上下留白
                            double ratio = (double)targetRect.Height / (double)sourceRect.Height;
                            int w = (int)(sourceRect.Width * ratio);
                            rect = new Rectangle(targetRect.X + (targetRect.Width - w) / 2, targetRect.Y, w, targetRect.Height);
                        } else {//缩放宽度，左右留白
                            double ratio = (double)targetRect.Width / (double)sourceRect.Width;
                            int h = (int)(sourceRect.Height * ratio);
                            rect = new Rectangle(targetRect.X, targetRect.Y + (targetRect.Height - h) / 2, targetRect.Width, h);
                        }
                        targetRect = rect;
                        break;
                    }
            }
        }

        /// <summary>
        /// Parses year:month:day hour:minute:second text with colons in the date part, after
        /// trimming trailing NULs, as local time. Any failure is logged and gives the current local
        /// time.
        /// </summary>
        static DateTime DateTimeFromBytes(byte[] value) {
            try {
               return DateTime.ParseExact(System.Text.Encoding.UTF8.GetString(value).TrimEnd('\0'), "yyyy\\:MM\\:dd HH\\:mm\\:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal);
                    } catch (Exception ex) {
                Loger.WriteLine($"DateTimeFromBytes failed,Set Default DateTime Now", ex);
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Raw files are moved to UserAlbumPhoto so OnWork copies them. EXIF is read only for user
        /// photos whose info is not yet assigned and that are neither HEIF nor raw; a failure to
        /// decode also moves the photo to UserAlbumPhoto.
        /// </summary>
        public void FixImageExif() {
            string extension = Source.GetFileExtension();
            isheifFile = HEIF.IsHEICFileExtension(extension);
            israwFile = Raw.IsRawFileExtension(extension);
            if (israwFile) {
                Photo.MediaType = MediaType.UserAlbumPhoto;
            }

            if (Photo.MediaType == MediaType.UserPhoto && !Photo.infoAssigned && !isheifFile && !israwFile) {
                try {
                    using (Stream stream = FullBufferedStream.Buffered(Source.OpenRead(System.IO.FileOptions.RandomAccess))) {
                        using (Image image = ImageFromStream(stream, false)) {
                            FixImageExif(image);
                        }
                    }
                } catch (Exception e) {
                    Loger.Write("ParseImageTime Error: ", e);
                    Photo.MediaType = MediaType.UserAlbumPhoto;
                }
            }
        }
        /// <summary>
        /// Maps the four rotation values; any other EXIF orientation becomes None.
        /// </summary>
        private PhotoOrientation FromExifOrientation(EXIFOrientation orientation) {
            switch (orientation) {
                case EXIFOrientation.NoRotate: return PhotoOrientation.None;
                case EXIFOrientation.Rotate90: return PhotoOrientation.Rotate90;
                case EXIFOrientation.Rotate180: return PhotoOrientation.Rotate180;
                case EXIFOrientation.Rotate270: return PhotoOrientation.Rotate270;
                default: return PhotoOrientation.None;
            }
        }
        /// <summary>
        /// Each tag is read only when it appears in PropertyIdList, so a missing tag leaves the
        /// Photo's current value. An ArgumentException is logged as a warning and stops the
        /// remaining fields from being read.
        /// </summary>
        private void FixImageExif(Image image) {
            try {
                Photo.Resolution = image.Size;
                if (Array.IndexOf(image.PropertyIdList, (int)ExifPropertyTagID.Orientation) >= 0) {
                    var pi = image.GetPropertyItem((int)ExifPropertyTagID.Orientation);
                    if (pi != null) {
                        // Orientation is read as a 16-bit value from the first two tag bytes, in
                        // machine byte order.
                        Photo.Orientation = FromExifOrientation((EXIFOrientation)BitConverter.ToInt16(pi.Value, 0));
                    }
                }
                if (Array.IndexOf(image.PropertyIdList, (int)ExifPropertyTagID.ExifDTOrig) >= 0) {
                    var pi = image.GetPropertyItem((int)ExifPropertyTagID.ExifDTOrig);
                    if (pi != null) {
                        // ExifDTOrig becomes the added time, and the DateTime tag below becomes
                        // the modified time.
                        Photo.AddedTime = DateTimeFromBytes(pi.Value);
                    }
                }
                if (Array.IndexOf(image.PropertyIdList, (int)ExifPropertyTagID.DateTime) >= 0) {
                    var pi = image.GetPropertyItem((int)ExifPropertyTagID.DateTime);
                    if (pi != null) {
                        Photo.ModifiedTime = DateTimeFromBytes(pi.Value);
                    }
                }
                // The reference starts as NUL, and only 'E' gives a positive sign, so a missing
                // reference makes the longitude negative.
                char lonRef = '\0';
                if (Array.IndexOf(image.PropertyIdList, (int)ExifPropertyTagID.GPSLongitudeRef) >= 0) {
                    var pi = image.GetPropertyItem((int)ExifPropertyTagID.GPSLongitudeRef);
                    if (pi != null) {
                        lonRef = BitConverter.ToChar(pi.Value, 0);
                    }
                }
                if (Array.IndexOf(image.PropertyIdList, (int)ExifPropertyTagID.GPSLongitude) >= 0) {
                    var pi = image.GetPropertyItem((int)ExifPropertyTagID.GPSLongitude);
                    if (pi != null) {
                        // Degrees, minutes and seconds are rationals at byte offsets 0, 8 and 16.
                        // Example: 30/1, 15/1, 36/1 with reference E gives (36/60 + 15)/60 + 30 =
                        // 30.26.
                        var degrees = new Rational(pi.Value);
                        var minutes = new Rational(pi.Value, 8);
                        var seconds = new Rational(pi.Value, 16);

                        double lon = ((seconds.ToDouble / 60 + minutes.ToDouble) / 60 + degrees.ToDouble) * (lonRef.Equals('E') ? 1 : -1);
                        Photo.Longitude = lon;
                    }
                }
                char latRef = '\0';
                if (Array.IndexOf(image.PropertyIdList, (int)ExifPropertyTagID.GPSLatitudeRef) >= 0) {
                    var pi = image.GetPropertyItem((int)ExifPropertyTagID.GPSLatitudeRef);
                    if (pi != null) {
                        latRef = BitConverter.ToChar(pi.Value, 0);
                    }
                }
                if (Array.IndexOf(image.PropertyIdList, (int)ExifPropertyTagID.GPSLatitude) >= 0) {
                    var pi = image.GetPropertyItem((int)ExifPropertyTagID.GPSLatitude);
                    if (pi != null) {
                        var degrees = new Rational(pi.Value);
                        var minutes = new Rational(pi.Value, 8);
                        var seconds = new Rational(pi.Value, 16);

                        // Same conversion; only an 'N' reference gives a positive latitude.
                        double lat = ((seconds.ToDouble / 60 + minutes.ToDouble) / 60 + degrees.ToDouble) * (latRef.Equals('N') ? 1 : -1);
                        Photo.Latitude = lat;
                    }
                }
            } catch (ArgumentException e) {
                Loger.WriteLine($"Photo Format Not Support Orientation Property {e.StackTrace}", LogLevel.Warning);
            }
        }
    }
}

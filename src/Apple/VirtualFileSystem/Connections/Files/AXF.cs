/*
 * Prepares one media item for syncing to a device. WF inspects the file first: it sets the
 * special-image flag and fills the media info with size, EXIF dates and GPS position. I(state)
 * later writes the item through the device connection. Plain stills are decoded, turned upright by
 * their orientation tag and handed to the base image writer, while special images and all other
 * media are copied byte for byte. The flag set by WF picks both the paths and the copy-or-convert
 * choice in I(state), so WF has to run first.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Text;
using System.Drawing;
using System.Globalization;
using System.Drawing.Imaging;
using Apple.Properties;
using MessageDialogs;
using ShellLibrary;
using Statistics;
using Utilities.Helpers;
using Utilities.Params;
using Utilities.ExifHelper;
using Utilities.ImageHelper;
using Utility.VirtualFileSystem;
using Utility.VirtualFileSystem.Connections;
using Utility.VirtualFileSystem.Devices;
using Utilities.Localization;
using Utilities.Diagnostics;
using Utilities.Handlers;
using Utilities.Path;
using Utilities.Types;
using System.Runtime.CompilerServices;

namespace Apple.VirtualFileSystem.Connections.Files
{
  internal partial class AXF : TXF
  {
    private const string ThumbsFolder = "Photos/Thumbs/";

    private const string AirlockPhotoFolder = "/Airlock/Photo/";

    private const string AirlockLiveVideoFolder = "/Airlock/Photo/IrisVideo/";

    /// <summary>
    /// Set by WF from the file extension and read twice in I(state). A stale value changes both the
    /// paths and whether the data is converted or copied.
    /// </summary>
    private bool isSpecialImage;

    public AXF(string sourcePath, BWF info, UJL syncManager, ZALRELIN.Device.SyncCompletedHandler syncCompletedHandler, object userState) : base(sourcePath, info, null, syncManager, syncCompletedHandler, userState, null, JHK.Z)
    {
    }

    /// <summary>
    /// Returns false without writing when agr is null. Otherwise it stores a path built from the
    /// thumbs folder and file name in base.VF and opens it for random access as the source. It then
    /// writes into a stream the connection opens on the target path. base.I(state) runs in every
    /// case, after both streams are closed.
    /// </summary>
    protected override bool I(object state)
    {
      bool result = false;
      if (this.agr != null)
      {
        // A major version of 7 or higher swaps the target for a shorter path built from the file
        // name alone.
        bool newLayout = this.agr.I.I.Major >= 7;
        OYE connection = this.agr.I;
        if (!this.isSpecialImage && this.Info.PB == ZALRELIN.Device.MediaType.Still)
        {
          base.VF = GAG.I("Photos/Thumbs/", this.FileName, "zTrgt/");
        }
        else
        {
          base.VF = QIG.I("Photos/Thumbs/", this.FileName, ".JPG", this.Info.MB);
        }
        string targetPath = base.VF;
        if (newLayout)
        {
          targetPath = ZAG.I("zTrgt/", this.FileName);
        }
        using (Stream source = TRK.NHB(base.VF.QF(FileOptions.RandomAccess)))
        {
          using (Stream target = connection.EB(targetPath))
          {
            if (!this.isSpecialImage && this.Info.PB == ZALRELIN.Device.MediaType.Still)
            {
              result = this.ConvertImage(source, target);
            }
            else
            {
              result = this.CopyStream(source, target);
            }
          }
        }
      }
      base.I(state);
      return result;
    }

    private bool CopyStream(Stream source, Stream target)
    {
      return base.VF(source, target);
    }

    private bool IsAnimated(Image image)
    {
      bool animated = false;
      try
      {
        if (image.RawFormat.Equals(ImageFormat.Gif))
        {
          animated = image.GetFrameCount(System.Drawing.Imaging.FrameDimension.Time) > 0;
        }
      }
      catch
      {
      }
      return animated;
    }

    private void CopyProperties(Image source, Image target)
    {
      try
      {
        PropertyItem[] propertyItems = source.PropertyItems;
        int index = 0;
        while (index < propertyItems.Length)
        {
          PropertyItem propertyItem = propertyItems[index];
          target.SetPropertyItem(propertyItem);
          index++;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Tries the ZQI decoder first. When that returns null, the stream is moved back to its start
    /// and decoded by GDI+, which needs the stream to stay open while the image is in use, as both
    /// callers keep it.
    /// </summary>
    private Image LoadImage(Stream stream, bool forConversion)
    {
      Image image = ZQI.I(stream, XRK.I(base.VF));
      if (image == null)
      {
        stream.Position = 0L;
        image = Image.FromStream(stream);
      }
      return image;
    }

    /// <summary>
    /// The start position is saved because decoding moves the stream and the writer must read the
    /// raw bytes from there. The finally block restores it on every path, and any exception is
    /// logged and turned into false.
    /// </summary>
    private bool ConvertImage(Stream source, Stream target)
    {
      long position = source.Position;
      bool result;
      try
      {
        using (Image image = this.LoadImage(source, true))
        {
          AXF.ApplyOrientation(image);
          source.Position = position;
          result = this.VF(source, target, image);
        }
      }
      catch (Exception ex)
      {
        VPK.Z("Cannot read image file: ", ex);
        result = false;
      }
      finally
      {
        source.Position = position;
      }
      return result;
    }

    /// <summary>
    /// Mode AB crops the source to the target's aspect ratio, centered. Mode BB shrinks the target
    /// to the source's ratio, centered, and other modes change nothing. For AB with a 400x300
    /// source and a 100x100 target, 0.75 is not above 1.0, so width = 300 and the source becomes
    /// 300x300 at x = (400 - 300) / 2 = 50.
    /// </summary>
    private static void AdjustRectangles(ref Rectangle source, ref Rectangle target, GOK mode)
    {
      switch (mode)
      {
        case GOK.AB:
        {
          double ratio = (double)target.Height / (double)target.Width;
          Rectangle rectangle;
          if ((double)source.Height / (double)source.Width > ratio)
          {
            int height = (int)((double)source.Width * ratio);
            rectangle = new Rectangle(source.X, (source.Height - height) / 2, source.Width, height);
          }
          else
          {
            int width = (int)((double)source.Height / ratio);
            rectangle = new Rectangle((source.Width - width) / 2, source.Y, width, source.Height);
          }
          source = rectangle;
          break;
        }
        // With the same sizes and the target at the origin, scale = 100 / 400 = 0.25 and height =
        // 75. The target becomes 100x75 at y = (100 - 75) / 2 = 12.
        case GOK.BB:
        {
          double scale = (double)source.Height / (double)source.Width;
          Rectangle rectangle2;
          if (scale > (double)target.Height / (double)target.Width)
          {
            scale = (double)target.Height / (double)source.Height;
            int width = (int)((double)source.Width * scale);
            rectangle2 = new Rectangle(target.X + (target.Width - width) / 2, target.Y, width, target.Height);
          }
          else
          {
            scale = (double)target.Width / (double)source.Width;
            int height = (int)((double)source.Height * scale);
            rectangle2 = new Rectangle(target.X, target.Y + (target.Height - height) / 2, target.Width, height);
          }
          target = rectangle2;
          break;
        }
      }
    }

    /// <summary>
    /// Rotates the image in place for three IWF values and leaves it unchanged for all others. Only
    /// ArgumentException is caught and logged. A 90 or 270 degree turn swaps width and height
    /// before the writer sees the image.
    /// </summary>
    private static void ApplyOrientation(Image image)
    {
      try
      {
        // The id list is checked first because GDI+ GetPropertyItem throws for a tag the image
        // lacks.
        if (Array.IndexOf(image.PropertyIdList, 274) >= 0)
        {
          PropertyItem propertyItem = image.GetPropertyItem(274);
          if (propertyItem == null)
          {
            return;
          }
          switch ((IWF)BitConverter.ToInt16(propertyItem.Value, 0))
          {
            case IWF.BB:
              image.RotateFlip(RotateFlipType.Rotate180FlipNone);
              break;
            case IWF.EB:
              image.RotateFlip(RotateFlipType.Rotate90FlipNone);
              break;
            case IWF.GB:
              image.RotateFlip(RotateFlipType.Rotate270FlipNone);
              break;
          }
        }
      }
      catch (ArgumentException ex)
      {
        VPK.I(string.Format("GetTags(): {0}", ex.StackTrace), UPK.AB);
      }
    }

    /// <summary>
    /// Parses the colon-separated EXIF date text as local time after trimming trailing characters.
    /// Text of any other form throws FormatException, which ReadPhotoInfo does not catch, so WF
    /// marks the item Unknown.
    /// </summary>
    private static DateTime ParseExifDate(byte[] value)
    {
      string text = Encoding.UTF8.GetString(value).TrimEnd(VAG.I(1));
      return DateTime.ParseExact(text, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
    }

    /// <summary>
    /// Sets the special-image flag for every item, then reads photo info only for stills that are
    /// neither special nor flagged by Info.aap. Any failure to open, decode or read the file sets
    /// the media type to Unknown, so I(state) later copies the item instead of converting it.
    /// </summary>
    public void WF()
    {
      string extension = XRK.AB(base.VF);
      this.isSpecialImage = ZQI.Z(extension);
      if (this.Info.PB != ZALRELIN.Device.MediaType.Still)
      {
        return;
      }
      if (this.Info.aap || this.isSpecialImage)
      {
        return;
      }
      try
      {
        using (Stream stream = TRK.NHB(base.VF.QF(FileOptions.RandomAccess)))
        {
          using (Image image = this.LoadImage(stream, false))
          {
            this.ReadPhotoInfo(image);
          }
        }
      }
      catch (Exception ex)
      {
        VPK.Z("Could not get photo info", ex);
        this.Info.PB = ZALRELIN.Device.MediaType.Unknown;
      }
    }

    /// <summary>
    /// Each value is stored only when its tag exists. Tags are read one by one, so an
    /// ArgumentException part way keeps the earlier values and is only logged.
    /// </summary>
    private void ReadPhotoInfo(Image image)
    {
      try
      {
        this.Info.QM = image.Size;
        if (Array.IndexOf(image.PropertyIdList, 36867) >= 0)
        {
          PropertyItem originalDateItem = image.GetPropertyItem(36867);
          if (originalDateItem != null)
          {
            this.Info.RB = AXF.ParseExifDate(originalDateItem.Value);
          }
        }
        if (Array.IndexOf(image.PropertyIdList, 306) >= 0)
        {
          PropertyItem dateItem = image.GetPropertyItem(306);
          if (dateItem != null)
          {
            this.Info.SB = AXF.ParseExifDate(dateItem.Value);
          }
        }
        // The reference letter is read before the coordinate because it sets the sign. For
        // example, 37, 46 and 30 give 37 + (30 / 60 + 46) / 60 = 37.775, which is negated to
        // -37.775 unless the letter is 'E'.
        char longitudeRef = '\0';
        if (Array.IndexOf(image.PropertyIdList, 3) >= 0)
        {
          PropertyItem longitudeRefItem = image.GetPropertyItem(3);
          if (longitudeRefItem != null)
          {
            longitudeRef = BitConverter.ToChar(longitudeRefItem.Value, 0);
          }
        }
        if (Array.IndexOf(image.PropertyIdList, 4) >= 0)
        {
          PropertyItem longitudeItem = image.GetPropertyItem(4);
          if (longitudeItem != null)
          {
            double degrees = new DPK(longitudeItem.Value).I;
            double minutes = new DPK(longitudeItem.Value, 8).I;
            double seconds = new DPK(longitudeItem.Value, 16).I;
            double longitude = (seconds / 60.0 + minutes) / 60.0 + degrees;
            longitude *= ((longitudeRef == 'E') ? 1 : -1);
            this.Info.ZN = longitude;
          }
        }
        // Same steps for latitude, with 'N' keeping the value positive.
        char latitudeRef = '\0';
        if (Array.IndexOf(image.PropertyIdList, 1) >= 0)
        {
          PropertyItem latitudeRefItem = image.GetPropertyItem(1);
          if (latitudeRefItem != null)
          {
            latitudeRef = BitConverter.ToChar(latitudeRefItem.Value, 0);
          }
        }
        if (Array.IndexOf(image.PropertyIdList, 2) >= 0)
        {
          PropertyItem latitudeItem = image.GetPropertyItem(2);
          if (latitudeItem != null)
          {
            double degrees = new DPK(latitudeItem.Value).I;
            double minutes = new DPK(latitudeItem.Value, 8).I;
            double seconds = new DPK(latitudeItem.Value, 16).I;
            double latitude = (seconds / 60.0 + minutes) / 60.0 + degrees;
            latitude *= ((latitudeRef == 'N') ? 1 : -1);
            this.Info.YN = latitude;
          }
        }
      }
      catch (ArgumentException ex)
      {
        VPK.I(string.Format("GetTags(): {0}", ex.StackTrace), UPK.AB);
      }
    }

    public BWF Info => (BWF)base.VF;

    public string FileName => PFG.I(((RXF)this).VF);
  }
}

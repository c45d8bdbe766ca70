/*
 * Describes one device image format: its id, pixel size, two margin sets, pixel format, output
 * encoding, colors and scaling mode. It is built either by FXF.I(TQK) from a property list or by
 * initializers in GXF. The derived properties turn these values into device file names, padded
 * dimensions and byte sizes. Two methods look those files up on a connection and remember a
 * positive answer.
 */
using System.Drawing;
using System.Globalization;
using System.Drawing.Imaging;
using Apple.Core.Images;
using Utilities.Helpers;
using Utilities.StructureHelper;

namespace Apple.VirtualFileSystem.Connections.Files.Photos
{
  internal class FXF
  {
    public int adr;

    public int ads;

    public int adt;

    public HWF adu;

    public HWF adv;

    public Color adw;

    public GOK adx;

    public PixelFormat ady;

    public bool adz;

    public ImageFormat aea;

    public Color aeb;

    public int aec;

    private bool fileChecked;

    private bool thumbFileChecked;

    private bool hasFile;

    private bool hasThumbFile;

    public int aeh;

    public int aei;

    /// <summary>
    /// Output defaults to BMP on a white background, and every numeric field starts at zero.
    /// </summary>
    public FXF()
    {
      this.aea = System.Drawing.Imaging.ImageFormat.Bmp;
      this.aeb = Color.White;
    }

    /// <summary>
    /// Colors are parsed as hexadecimal ARGB integers; missing or unparsable strings keep white and
    /// an empty transparent color. MaintainAspectRatio true selects mode CB, false mode BB. A
    /// PixelFormat other than RGB565 or RGB888 leaves the pixel format undefined, which makes every
    /// byte-size property zero.
    /// </summary>
    public static FXF I(TQK properties)
    {
      FXF spec = new FXF();
      spec.adr = properties.EB("FormatCode", 0);
      int result;
      if (int.TryParse(properties.GB("BackgroundColor", string.Empty), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result))
      {
        spec.aeb = Color.FromArgb(result);
      }
      if (int.TryParse(properties.GB("TransparentColor", string.Empty), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result))
      {
        spec.adw = Color.FromArgb(result);
      }
      spec.ads = properties.EB("RegularWidthInPixels", 0);
      spec.adt = properties.EB("RegularHeightInPixels", 0);
      spec.aeh = properties.EB("ThumbWidth", 0);
      spec.aei = properties.EB("ThumbHeight", 0);
      spec.adx = ((!properties.DB("MaintainAspectRatio", false)) ? GOK.BB : GOK.CB);
      spec.adv = new HWF(properties.EB("RightMarginInPixels", 0));
      spec.adu = new HWF(properties.EB("TopMarginInPixels", 0), properties.EB("BottomMarginInPixels", 0), properties.EB("LeftMarginInPixels", 0), properties.EB("RightMarginInPixels", 0));
      string text = properties.GB("PixelFormat", string.Empty);
      if (text != null)
      {
        if (!(text == "RGB565"))
        {
          if (text == "RGB888")
          {
            spec.ady = PixelFormat.Format24bppRgb;
            spec.aea = System.Drawing.Imaging.ImageFormat.Jpeg;
          }
        }
        else
        {
          spec.ady = PixelFormat.Format16bppRgb565;
          spec.aea = System.Drawing.Imaging.ImageFormat.Bmp;
        }
      }
      spec.adz = properties.DB("Interlaced", false);
      return spec;
    }

    /// <summary>
    /// Only a found, non-empty file is remembered. A missing or empty file is asked about again on
    /// the next call.
    /// </summary>
    public bool I(OYE connection)
    {
      if (!this.fileChecked || !this.hasFile)
      {
        GYE file = connection.DB(this.FileName);
        this.hasFile = (file != null && ((PYE)file).GAB > 0);
        this.fileChecked = true;
      }
      return this.hasFile;
    }

    /// <summary>
    /// Same caching as I(OYE), but the thumbnail must also have FJ set to count.
    /// </summary>
    public bool Z(OYE connection)
    {
      if (!this.thumbFileChecked || !this.hasThumbFile)
      {
        GYE file = connection.DB(this.ThumbFileName);
        this.hasThumbFile = (file != null && ((PYE)file).FJ && ((PYE)file).GAB > 0);
        this.thumbFileChecked = true;
      }
      return this.hasThumbFile;
    }

    public string FileName => string.Format("Solium_{0}_{1}.rgb", this.ads + this.adu.DB, this.adt + this.adu.EB);

    public string ThumbFileName => string.Format("Solium_{0}_thumb.rgb", this.adr);

    public int FullWidth => this.ads + this.adu.DB + this.adv.DB;

    public int FullHeight => this.adt + this.adu.EB + this.adv.EB;

    /// <summary>
    /// Bytes per padded row: a full width of 120 at 16 bits per pixel gives 120 * 16 / 8 = 240.
    /// </summary>
    public int AB => this.FullWidth * this.GetBitsPerPixel(this.ady) / 8;

    /// <summary>
    /// Bytes of the whole padded image, so 120x120 at 16 bits gives 28800.
    /// </summary>
    public int BB => this.FullWidth * this.FullHeight * this.GetBitsPerPixel(this.ady) / 8;

    public int CB => this.adt * this.ads * this.GetBitsPerPixel(this.ady) / 8;

    /// <summary>
    /// Padded byte count plus the aec extra bytes, so with aec 28 the example above becomes 28828.
    /// </summary>
    public int DB => this.BB + this.aec;

    public Rectangle ImageBounds => this.I(new Size(this.ads, this.adt));

    /// <summary>
    /// Places a rectangle of the given size at the sums of the two margin sets' AB and CB values.
    /// </summary>
    public Rectangle I(Size size)
    {
      return new Rectangle(this.adu.AB + this.adv.AB, this.adu.CB + this.adv.CB, size.Width, size.Height);
    }

    /// <summary>
    /// Padded size, grown to the thumbnail size where that is larger. A 120x120 full size with a
    /// 160x100 thumbnail gives 160x120.
    /// </summary>
    public Size CanvasSize
    {
      get
      {
        Size result = new Size(this.FullWidth, this.FullHeight);
        if (this.aeh > result.Width)
        {
          result.Width = this.aeh;
        }
        if (this.aei > result.Height)
        {
          result.Height = this.aei;
        }
        return result;
      }
    }

    /// <summary>
    /// Shallow copy; GXF hands these copies out so changes to them leave its catalog entries
    /// intact.
    /// </summary>
    public FXF I()
    {
      return (FXF)this.MemberwiseClone();
    }

    /// <summary>
    /// Unlisted formats and most flag values give 0, which turns every byte-size property into 0.
    /// </summary>
    private int GetBitsPerPixel(PixelFormat format)
    {
      switch (format)
      {
        case PixelFormat.Max:
        case PixelFormat.PAlpha:
        case PixelFormat.Gdi:
          return 0;
        case PixelFormat.Undefined:
        case PixelFormat.Extended:
          return 0;
        case PixelFormat.Format1bppIndexed:
          return 1;
        case PixelFormat.Format4bppIndexed:
          return 4;
        case PixelFormat.Format8bppIndexed:
          return 8;
        case PixelFormat.Format16bppRgb555:
        case PixelFormat.Format16bppRgb565:
        case PixelFormat.Format16bppArgb1555:
        case PixelFormat.Format16bppGrayScale:
          return 16;
        case PixelFormat.Format24bppRgb:
          return 24;
        case PixelFormat.Format32bppRgb:
        case PixelFormat.Format32bppPArgb:
        case PixelFormat.Format32bppArgb:
          return 32;
        case PixelFormat.Format48bppRgb:
          return 48;
        case PixelFormat.Format64bppPArgb:
        case PixelFormat.Format64bppArgb:
          return 64;
        case PixelFormat.Indexed:
          return 0;
        case PixelFormat.Alpha:
        case PixelFormat.Canonical:
          return 32;
        default:
          return 0;
      }
    }
  }
}

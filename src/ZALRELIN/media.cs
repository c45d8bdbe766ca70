using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ZALRELIN
{
    internal partial class PhotoSynchronizer : MMV
    {
        const string THUMBNAILS_PATHNAME = "Photos/Thumbs/";

        public PhotoSynchronizer(string sourceFolder, CIV destDevice, KDN profile,
			ZALRELIN.Device.SyncCompletedHandler completionCallback, object sender)
			: base(sourceFolder, destDevice, null, profile, completionCallback, sender, null, SRN.Photo)
        {
        }

        /// <summary>
        /// Copies the current item base.YV into the folder held in wv and returns whether that copy
        /// succeeded, or false when wv is null. base.I runs afterwards whether or not a copy was
        /// made, unless opening a stream throws, and its result does not change what this method
        /// returns.
        /// </summary>
        protected override bool I(object param)
        {
			bool retVale = false;

			if (this.wv != null)
			{
				RVL destinationFolder = this.wv.I;

				// Before any stream is opened, the item is replaced by a new value built from it:
				// Photo items go through VAV.I, and every other kind goes through OYV.I, which
				// also receives the item's HL method as a delegate.
				if (base.YV.LW == ZALRELIN.Device.MediaType.Photo)
				{
					base.YV = VAV.I(DAV.I(146641), base.YV, DAV.I(147766));
				}
				else
				{
					base.YV = OYV.I(DAV.I(146641), base.YV, DAV.I(685), base.YV.HL);
				}

				// The source must allow seeking, because CopyImage reads Position and sets it back
				// after decoding; both streams are disposed when their using blocks end.
				using (Stream sourceStream = LDN.IW(base.YV.HL(FileOptions.RandomAccess)))
				{
					using (Stream destStream = destinationFolder.BL(base.YV))
					{
						// Items of kind Other are copied byte for byte, and every other kind is
						// decoded as an image first, so a file that fails to decode makes the
						// result false.
						if (base.YV.LW == ZALRELIN.Device.MediaType.Other)
						{
							retVale = this.CopyStream(sourceStream, destStream);
						}
						else
						{
							retVale = this.CopyImage(sourceStream, destStream);
						}
					}
				}
			}

			bool retVal = base.I(param);
			return retVale;
        }

        private bool CopyStream(Stream source, Stream destination)
        {
            return base.YV(source, destination);
        }

        private bool CopyImage(Stream source, Stream destination)
        {
			// The starting position is saved so that the bytes can be read twice: once by
			// Image.FromStream for decoding and again by the YV overload that writes them out.
			long initialSourcePosition = source.Position;
			try
			{
				using (Image image = Image.FromStream(source))
				{
					// AdjustImage turns only the decoded bitmap in memory; the rewound source
					// still holds the untouched file bytes, and both are passed on together.
					AdjustImage(image);
					source.Position = initialSourcePosition;
					return this.YV(source, destination, image);
				}
			}
			catch (Exception e)
			{
				// Any exception, from an unsupported image format to a failed write, is logged and
				// turned into a false result instead of being thrown.
				JKN.Z(DAV.I(147779), e);
				return false;
			}
			finally
			{
				// Restores the position on every path, including after an exception, so the caller
				// gets the stream back where it handed it over.
				source.Position = initialSourcePosition;
			}
        }

        /// <summary>
        /// Fits a source area and a destination area to each other. With FRV.Z, the source is
        /// cropped to the destination's height-to-width ratio and centred. With default(FRV), the
        /// destination is shrunk to the source's ratio and centred, leaving bars. Any other option
        /// leaves both rectangles unchanged.
        /// </summary>
        static void AdjustImageAreaRect(ref Rectangle source, ref Rectangle destination, FRV option)
        {
			if (option == FRV.Z)
			{
				double num1 = (double)destination.Height / (double)destination.Width;
				double num2 = (double)source.Height / (double)source.Width;

				Rectangle src;
				// Example: a 100×50 destination (ratio 0.5) and a 200×200 source (ratio 1). The
				// source is relatively taller, so its height becomes 200 × 0.5 = 100 and the
				// source becomes (X, 50, 200, 100).
				if (num2 > num1)
				{
					int height = (int)(source.Width * num1);
					src = new Rectangle(source.X, (source.Height - height) / 2, source.Width, height);
				}
				else
				{
					int width = (int)(source.Height / num1);
					src = new Rectangle((source.Width - width) / 2, source.Y, width, source.Height);
				}
				source = src;
			}
			else if (option == default(FRV))
			{
				double num1 = source.Height;
				double num2 = num1 / (double)source.Width;
				double num3 = (double)destination.Height / (double)destination.Width;
				Rectangle dest;
				// Example: a 200×100 source (ratio 0.5) into a 100×100 destination (ratio 1). The
				// source is wider, so the scale is 100 / 200 = 0.5, the height is 50 and the
				// destination becomes (X, Y + 25, 100, 50). The int casts truncate to whole
				// pixels.
				if (num2 > num3)
				{
					num2 = (double)destination.Height / (double)source.Height;
					int width = (int)(source.Width * num2);
					dest = new Rectangle(destination.X + (destination.Width - width) / 2,
                        destination.Y, width, destination.Height);
				}
				else
				{
					num2 = (double)destination.Width / (double)source.Width;
					int height = (int)(source.Height * num2);
					dest = new Rectangle(destination.X, destination.Y + (destination.Height - height) / 2,
                        destination.Width, height);
				}
				destination = dest;
			}
        }

        /// <summary>
        /// Reads EXIF tag 274 (Orientation) and turns the bitmap in place by 180, 90 or 270 degrees
        /// according to the VRV value; values without a case leave the image unchanged.
        /// </summary>
        static void AdjustImage(Image img)
        {
			try
			{
				// PropertyIdList is checked first because GetPropertyItem throws ArgumentException
				// for a tag the image lacks, which is the same exception type the catch below
				// logs.
				if (Array.IndexOf(img.PropertyIdList, 274) >= 0)
				{
					PropertyItem propItem = img.GetPropertyItem(274);
					if (propItem != null)
					{
						// The orientation is taken from the first two bytes of the property value
						// as a 16-bit number in the machine's byte order.
						int numOrientation = BitConverter.ToInt16(propItem.Value, 0);
						switch ((VRV)numOrientation)
						{
							case VRV.Z:
								{
									break;
								}
							case VRV.LL:
								{
									img.RotateFlip(RotateFlipType.Rotate180FlipNone);
									break;
								}
							case VRV.BL:
								{
									img.RotateFlip(RotateFlipType.Rotate90FlipNone);
									break;
								}
							case VRV.OL:
								{
									img.RotateFlip(RotateFlipType.Rotate270FlipNone);
									break;
								}
						}
					}
				}
			}
			catch (ArgumentException e)
			{
				JKN.I(string.Format(DAV.I(147824), e.StackTrace), MKN.Error);
			}
        }

        /// <summary>
        /// Decodes an EXIF date: the bytes are read as UTF-8, trailing NUL terminators are cut off,
        /// and the text must match the format from DAV.I(147923) exactly or ParseExact throws
        /// FormatException. AssumeLocal treats the parsed time as local time.
        /// </summary>
        static DateTime ParseExifPropertyValue(byte[] value)
        {
            string s = System.Text.Encoding.UTF8.GetString(value).TrimEnd('\0');
			return DateTime.ParseExact(s, DAV.I(147923), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        }

        /// <summary>
        /// Only Photo items whose DL flag is clear are read; every other item is left as it is.
        /// </summary>
        public void FillPhotoInfoWithDeviceInfo()
        {
            if (base.YV.LW == ZALRELIN.Device.MediaType.Photo)
            {
				if (!base.YV.DL)
				{
					try
					{
						// If opening or decoding fails, the error is logged and the item becomes
						// MediaType.Other, so it is no longer handled as a photo. Exceptions that
						// the private overload does not catch end up here too.
						using (Stream sourceStream = LDN.IW(base.YV.HL(FileOptions.RandomAccess)))
						{
							using (Image img = Image.FromStream(sourceStream))
							{
								FillPhotoInfoWithDeviceInfo(img);
							}
						}
					}
					catch (Exception e)
					{
						JKN.Z(DAV.I(147970), e);
						base.YV.LW = ZALRELIN.Device.MediaType.Other;
					}
				}
            }
        }

        /// <summary>
        /// Copies the decoded size and EXIF data into the item one tag at a time, and reads each
        /// tag only when PropertyIdList lists it, so a missing tag leaves its member unchanged.
        /// Only ArgumentException is handled here, so a FormatException from an unparsable date
        /// goes up to the public overload, which marks the item Other. Members set before that
        /// failure keep their new values.
        /// </summary>
        void FillPhotoInfoWithDeviceInfo(Image img)
        {
			try
			{
				base.YV.UN = img.Size;

				// Tag 36867 is EXIF DateTimeOriginal and is stored in QW; tag 306 below is the
				// EXIF DateTime and is stored in BW.
				if (Array.IndexOf(img.PropertyIdList, 36867) >= 0)
				{
					PropertyItem prop = img.GetPropertyItem(36867);
					if (prop != null)
					{
						base.YV.QW = ParseExifPropertyValue(prop.Value);
					}
				}

				if (Array.IndexOf(img.PropertyIdList, 306) >= 0)
				{
					PropertyItem prop = img.GetPropertyItem(306);
					if (prop != null)
					{
						base.YV.BW = ParseExifPropertyValue(prop.Value);
					}
				}

				// Tags 3 and 4 are the GPS longitude reference and the longitude. The reference is
				// read first because it sets the sign. On a little-endian machine,
				// BitConverter.ToChar turns an ASCII E followed by a NUL into 'E'.
				char refGpsLati = '\0';
				if (Array.IndexOf(img.PropertyIdList, 3) >= 0)
				{
                    PropertyItem prop = img.GetPropertyItem(3);
					if (prop != null)
					{
						refGpsLati = BitConverter.ToChar(prop.Value, 0);
					}
				}

				if (Array.IndexOf(img.PropertyIdList, 4) >= 0)
				{
                    PropertyItem prop = img.GetPropertyItem(4);
					if (prop != null)
					{
						// The three numbers sit at byte offsets 0, 8 and 16 and hold degrees,
						// minutes and seconds. Example: 40, 30 and 36 give (36 / 60 + 30) / 60 +
						// 40 = 40.51. The result is negated unless the reference is 'E', so when
						// the reference tag is absent, leaving '\0', the value is negative.
						double degrees = new DKN(prop.Value).I;
						double minutes = new DKN(prop.Value, 8).I;
						double seconds = new DKN(prop.Value, 16).I;
						double longitude = ((seconds / 60.0 + minutes) / 60.0 + degrees) * (!refGpsLati.Equals('E') ? -1 : 1);
						base.YV.OR = longitude;
					}
				}

				// Tags 1 and 2 are the GPS latitude reference and the latitude, combined the same
				// way. Here the value is negative unless the reference is 'N', and the result goes
				// to PR.
				char refGpsLon = '\0';
				if (Array.IndexOf(img.PropertyIdList, 1) >= 0)
				{
                    PropertyItem prop = img.GetPropertyItem(1);
					if (prop != null)
					{
						refGpsLon = BitConverter.ToChar(prop.Value, 0);
					}
				}

				if (Array.IndexOf(img.PropertyIdList, 2) >= 0)
				{
                    PropertyItem prop = img.GetPropertyItem(2);
					if (prop != null)
					{
						double degrees = new DKN(prop.Value).I;
						double minutes = new DKN(prop.Value, 8).I;
						double seconds = new DKN(prop.Value, 16).I;
						double latitude = ((seconds / 60.0 + minutes) / 60.0 + degrees) * (!refGpsLon.Equals('N') ? -1 : 1);
						base.YV.PR = latitude;
					}
				}
			}
			catch (ArgumentException e)
			{
				JKN.I(string.Format(DAV.I(147824), e.StackTrace), MKN.Error);
			}
        }

        public CIV DestinationDevice
        {
            get
            {
                // Worked out from the current item by QZV.I on every read; nothing is cached.
                return QZV.I(base.YV);
            }
        }

        public string SourceName
        {
            get
            {
                // Takes YV as seen through the RMV type rather than through base.YV, and turns it
                // into a name with NGV.I.
                return NGV.I(((RMV)this).YV);
            }
        }
    }

    /// <summary>
    /// Pairs an item with its category, rank and original index so that a list of entries can be
    /// sorted with Compare, for example by List.Sort.
    /// </summary>
    internal class MediaIconEntry
    {
		public int Rank;
		public object Value;
		public RKQ Category;
		public int Index;
		
		public MediaIconEntry(object item, RKQ category, int rank, int index)
		{
			this.Value = item;
			this.Category = category;
			this.Rank = rank;
			this.Index = index;
		}

		/// <summary>
		/// Puts category Other after every entry of a different category, then sorts by ascending
		/// Rank, then by ascending Index, which breaks rank ties. Two entries of different
		/// categories where neither is Other are compared by rank alone. Example: (Other, rank 1)
		/// against another category with rank 5 returns 1, so the Other entry sorts later despite
		/// its lower rank.
		/// </summary>
		public static int Compare(MediaIconEntry first, MediaIconEntry second)
		{
			if (first.Category != second.Category)
			{
				if (first.Category == RKQ.Other)
				{
					return 1;
				}
				else if (second.Category == RKQ.Other)
				{
					return -1;
				}
			}

			int difference = first.Rank.CompareTo(second.Rank);
			if (difference == 0)
			{
				difference = first.Index.CompareTo(second.Index);
			}
			return difference;
		}

		public object Item
		{
			get
			{
				return this.Value;
			}
		}
    }

	/// <summary>
	/// Binary thumbnail index: an array of fixed-size TemplateFile entries followed by one
	/// UnfairHeader. Because this is a struct, the DataLength and EntriesOffset setters change only
	/// the copy they are called on, so call them on a variable and not on a value returned from a
	/// method or property.
	/// </summary>
	internal struct ThumbnailIndex
	{
		public TemplateFile[] TFs;

		public UnfairHeader UnfairHeader;

		/// <summary>
		/// Entries start zeroed, and the header records fileCount as its entry count along with its
		/// default values.
		/// </summary>
		public ThumbnailIndex(int fileCount)
		{
			this.TFs = new TemplateFile[fileCount];
			this.UnfairHeader = new UnfairHeader(fileCount);
		}

		public int DataLength
		{
			set
			{
				this.UnfairHeader.DataLength = value;
			}
		}

		public int EntriesOffset
		{
			set
			{
				this.UnfairHeader.EntriesOffset = value;
			}
		}

		/// <summary>
		/// Writes every entry in order and the header last, which is the layout Read expects: the
		/// header fills the final bytes, and with EntriesOffset 0 the entries start at the
		/// beginning.
		/// </summary>
		public void Write(Stream stream)
		{
			using (IYN binaryWriter = new IYN(new JDN(stream)))
			{
				foreach (TemplateFile current in this.TFs)
				{
					current.Write(binaryWriter);
				}
				this.UnfairHeader.Write(binaryWriter);
			}
		}

		public void Read(Stream stream)
		{
			using (NYN binaryReader = new NYN(new JDN(stream)))
			{
				// Marshal.SizeOf measures the header as thirteen four-byte ints, 52 bytes, so the
				// header is read from the last 52 bytes of the stream.
				int num = Marshal.SizeOf(typeof(UnfairHeader));
				long num2 = stream.Seek((long)(-(long)num), SeekOrigin.End);
				this.UnfairHeader.Read(binaryReader);
				// Entries are read from EntriesOffset until only header-sized bytes remain.
				long num3 = stream.Seek((long)this.UnfairHeader.EntriesOffset, SeekOrigin.Begin);
				List<TemplateFile> list = new List<TemplateFile>();
				// The number of entries comes from the stream length, not from the header's
				// EntryCount. Example: an 88-byte stream with EntriesOffset 0 yields 12-byte
				// entries at 0, 12 and 24, then stops at 36 with exactly 52 bytes left.
				while (stream.Length - stream.Position > (long)num)
				{
					TemplateFile templateFile = default(TemplateFile);
					templateFile.Read(binaryReader);
					list.Add(templateFile);
				}
				this.TFs = list.ToArray();
			}
		}

		public int TotalSize
		{
			get
			{
				// Bytes that Write produces: 12 per entry plus the 52-byte header. For 4 entries
				// that is 4 × 12 + 52 = 100.
				return Marshal.SizeOf(typeof(TemplateFile)) * this.TFs.Length + Marshal.SizeOf(typeof(UnfairHeader));
			}
		}
	}

	/// <summary>
	/// One index entry of three ints, 12 bytes by Marshal.SizeOf; Write and Read must keep the same
	/// field order.
	/// </summary>
	internal struct TemplateFile
	{
        public int MagicIdentity;
		public int OwnerSpecificId;
		public int Type;

		public void Write(IYN writer)
		{
			writer.WL(this.MagicIdentity);
			writer.WL(this.OwnerSpecificId);
			writer.WL(this.Type);
		}

		public void Read(NYN reader)
		{
			this.MagicIdentity = reader.XL();
			this.OwnerSpecificId = reader.XL();
			this.Type = reader.XL();
		}
	}

	/// <summary>
	/// Trailer of the thumbnail index. Read and Write must handle the fields in the same order as
	/// each other, and ThumbnailIndex sizes the trailer with Marshal.SizeOf of this struct, so
	/// adding or removing a field changes both the file layout and where Read looks for the header.
	/// </summary>
	internal struct UnfairHeader
	{
		public int Verification0;
		public int Version;
		public int MaxSizeOf1;
		/// <summary>
		/// Set only by the constructor and by Read, and written back by Write; ThumbnailIndex.Read
		/// does not use it to decide how many entries to read.
		/// </summary>
		private int EntryCount;
		public int Size;
		public int EntriesOffset;
		public int Reserved1;
		public int Reserved2;
		public int Reserved3;
		public int m_Verification1;
		public int DataLength;
		public int Flags;
		public int Magic;

        /// <summary>
        /// Default values for a new index. EntriesOffset starts at 0, which matches
        /// ThumbnailIndex.Write placing the entries at the start of the stream, and DataLength
        /// stays 0 until it is set through ThumbnailIndex.
        /// </summary>
        public UnfairHeader(int entryCount)
        {
			this.Verification0 = 0;
			this.Version = 32;
			this.MaxSizeOf1 = 0;
			this.EntryCount = entryCount;
			this.Size = 12;
			this.EntriesOffset = 0;
			this.Reserved1 = 0;
			this.Reserved2 = 0;
			this.Reserved3 = 0;
			this.m_Verification1 = 105;
			this.DataLength = 0;
			this.Flags = 2;
			this.Magic = 1768780904;
        }

		public void Read(NYN reader)
		{
			this.Verification0 = reader.XL();
			this.Version = reader.XL();
			this.MaxSizeOf1 = reader.XL();
			this.EntryCount = reader.XL();
			this.Size = reader.XL();
			this.EntriesOffset = reader.XL();
			this.Reserved1 = reader.XL();
			this.Reserved2 = reader.XL();
			this.Reserved3 = reader.XL();
			this.m_Verification1 = reader.XL();
			this.DataLength = reader.XL();
			this.Flags = reader.XL();
			this.Magic = reader.XL();
		}

		public void Write(IYN writer)
		{
			writer.WL(this.Verification0);
			writer.WL(this.Version);
			writer.WL(this.MaxSizeOf1);
			writer.WL(this.EntryCount);
			writer.WL(this.Size);
			writer.WL(this.EntriesOffset);
			writer.WL(this.Reserved1);
			writer.WL(this.Reserved2);
			writer.WL(this.Reserved3);
			writer.WL(this.m_Verification1);
			writer.WL(this.DataLength);
			writer.WL(this.Flags);
			writer.WL(this.Magic);
		}
	}

	/// <summary>
	/// Describes thumbnail spatial properties
	/// </summary>
	internal class ImagePropertyList
	{
        /// <summary>
        /// ID is the key in ImagePropertyGroup's table and also names the stretched file through
        /// StretchedPath.
        /// </summary>
        public int ID;
		public int Width;
		public int Height;
		public BRV Padding;
		public BRV Margin;
		public Color BackColor;
        public FRV Aspect;
        public PixelFormat Format;
		public bool IsSizeFixed;
		/// <summary>
		/// Extra bytes added to ImageBufferLength to give TotalRawLength; every sized format in
		/// ImagePropertyGroup sets it to 28.
		/// </summary>
		public int CropFactor;

        /// <summary>
        /// Cache for the two existence checks: each Checked flag records that a lookup ran, and
        /// each Exists flag records its result. MemberwiseClone copies these flags, so a clone
        /// starts with the original's cached answers.
        /// </summary>
        bool proportionalChecked;
        bool stretchedChecked;
        bool proportionalExists;
        bool stretchedExists;

		public ImagePropertyList()
        {
        }

		/// <summary>
		/// Decides whether the proportional thumbnail exists in the specified device folder.
		/// </summary>
		/// <param name="dev">device folder to examine.</param>
		/// <returns>true if the proportional thumbnail is present and not empty.</returns>
		public bool HasProportionalThumbnail(RVL dev)
        {
			// A positive answer is cached for good, but a negative one triggers a new lookup on
			// every call. A thumbnail written later is still found, but deleting a file that was
			// already found goes unnoticed.
			if (!proportionalChecked || !proportionalExists)
			{
                string thmbPath = this.ProportionalPath;
                RVL.IVL prt = dev.BL(thmbPath);
				proportionalExists = prt != null && prt.I > 0;
				proportionalChecked = true;
			}
            return proportionalExists;
        }
		/// <summary>
		/// Decides whether the stretched image exists in the specified device folder.
		/// </summary>
		/// <param name="dev">device folder to examine.</param>
		/// <returns>true if the stretched image is present and not empty.</returns>
        public bool HasStretchedThumbnail(RVL dev)
        {
			if (!stretchedChecked || !stretchedExists)
			{
				// Same caching rule as HasProportionalThumbnail, with the lookup made at
				// StretchedPath.
				RVL.IVL prt = dev.BL(StretchedPath);
				stretchedExists = prt != null && prt.I > 0;
				stretchedChecked = true;
			}
            return stretchedExists;
        }
		/// <summary>
		/// Gets the path of the proportional thumbnail.
		/// </summary>
        public string ProportionalPath
        {
            get
            {
                // The name uses the padded size, Width plus Padding.BL and Height plus Padding.QL,
                // inserted into the format string from DAV.I(148015).
                return string.Format(DAV.I(148015),
					(Width + Padding.BL),
					(Height + Padding.QL));
            }
        }
		/// <summary>
		/// Gets the path of the stretched image.
		/// </summary>
        public string StretchedPath
        {
            get
            {
                // The name depends on ID alone, so formats sharing an ID would share one stretched
                // file.
                return string.Format(DAV.I(148086), ID);
            }
        }
		/// <summary>
		/// Gets sum of raw image height(without padding) and padding
		/// </summary>
        public int VSize
        {
			get
			{
				// Adds the BL parts of both padding and margin to Height; HSize below adds the QL
				// parts to Width instead.
				return Height + Padding.BL + Margin.BL;
			}
        }
		/// <summary>
		/// Gets sum of raw image width(without padding) and padding.
		/// </summary>
        public int HSize
        {
			get
			{
				return Width + Padding.QL + Margin.QL;
			}
        }
		/// <summary>
		/// Gets size of image row.
		/// </summary>
        public int RowLength
        {
			get
			{
				// Multiplies before dividing by 8, so formats below one byte per pixel truncate:
				// 10 pixels at 1 bpp give 10 / 8 = 1 byte. Example: HSize 80 at 16 bpp gives 80 ×
				// 16 / 8 = 160 bytes.
				return HSize * GetBpp(Format) / 8;
			}
        }
		/// <summary>
		/// Gets size of raw image buffer.
		/// </summary>
        public int ImageBufferLength
        {
			get
			{
				// The whole padded canvas of HSize × VSize pixels. Example: 80 × 80 at 16 bpp
				// gives 12800 bytes, and a PixelFormat that maps to 0 bpp gives 0.
				return HSize * VSize * GetBpp(Format) / 8;
			}
        }
		/// <summary>
		/// Gets size of raw and unpadded image buffer.
		/// </summary>
        public int ThumbIterationBufferLength
        {
			get
			{
				// The same product using only the unpadded Width and Height; Say10Icon's 75 × 75
				// at 16 bpp gives 75 × 75 × 2 = 11250 bytes.
				return Width * Height * GetBpp(Format) / 8;
			}
        }
		/// <summary>
		/// Gets sum of padded image buffer size and crop factor.
		/// </summary>
        public int TotalRawLength
        {
			get
			{
				// Example: a 12800-byte canvas with CropFactor 28 gives 12828.
				return ImageBufferLength + CropFactor;
			}
        }
		/// <summary>
		/// Gets raw image canvas area.
		/// </summary>
        public Rectangle SrcRect
        {
			get
			{
				// The image area inside the canvas, with the same Width × Height as
				// ThumbIterationBufferLength, offset by the DL parts of padding and margin on X
				// and the WL parts on Y.
				return new Rectangle(Padding.DL + Margin.DL, Padding.WL + Margin.WL, Width, Height);
			}
        }

		public ImagePropertyList Clone()
		{
			// MemberwiseClone makes a shallow copy that also carries the cached existence flags.
			return HEV.I(this.MemberwiseClone());
		}

		/// <summary>
		/// Bits per pixel for a PixelFormat, used by every buffer length above. Values that are not
		/// concrete layouts, such as Indexed, Gdi, PAlpha, Extended, Max and Undefined, give 0, as
		/// does any format not listed. Alpha and Canonical give 32.
		/// </summary>
		static int GetBpp(PixelFormat format)
		{
			switch (format)
			{
				default:
					break;

				case PixelFormat.Max:
				case PixelFormat.Indexed:
				case PixelFormat.Gdi:
				case PixelFormat.PAlpha:
					return 0;

				case PixelFormat.Format1bppIndexed:
					return 1;

				case PixelFormat.Format4bppIndexed:
					return 4;

				case PixelFormat.Format8bppIndexed:
					return 8;

				case PixelFormat.Format16bppArgb1555:
				case PixelFormat.Format16bppGrayScale:
				case PixelFormat.Format16bppRgb555:
				case PixelFormat.Format16bppRgb565:
					return 16;

				case PixelFormat.Format24bppRgb:
					return 24;

				case PixelFormat.Format32bppArgb:
				case PixelFormat.Format32bppPArgb:
				case PixelFormat.Format32bppRgb:
					return 32;

				case PixelFormat.Format48bppRgb:
					return 48;

				case PixelFormat.Format64bppArgb:
				case PixelFormat.Format64bppPArgb:
					return 64;

				case PixelFormat.Undefined:
				case PixelFormat.Extended:
					return 0;
				
				case PixelFormat.Alpha:
				case PixelFormat.Canonical:
					return 32;
			}
			return 0;
		}
	}

	/// <summary>
	/// Provides the thumbnail formats used by the devices.
	/// </summary>
	internal static class ImagePropertyGroup
	{
        /// <summary>
        /// One shared instance per format. All and GetImagePropertyOfType return these same
        /// instances, so a caller's changes are seen everywhere, while ThumbailsAlbum returns
        /// clones.
        /// </summary>
        static ImagePropertyList DummyImageProperty;
        static ImagePropertyList ImageProperty;
        static ImagePropertyList StarterIconDefinition;
        static ImagePropertyList Say10Icon;
        static ImagePropertyList Say11Icon;
        static ImagePropertyList AlbumArt1Icon;
        static ImagePropertyList AlbumArt2Icon;
        static ImagePropertyList SayIcon;
        static ImagePropertyList RefreshIcon;
        static ImagePropertyList FrolicIcon;
        static ImagePropertyList LetsDoThisIcon;
        static ImagePropertyList MessIcon;
        static ImagePropertyList StarterMarginIcon;
        static ImagePropertyList StarterMessIcon;
        static ImagePropertyList DefaultIcon;
        static ImagePropertyList ArtistIcon;
        static ImagePropertyList WindowShoppingIcon;
        static ImagePropertyList VideoToolboxIcon;
        /// <summary>
        /// Every format keyed by its ID. The static constructor fills it once with all 18
        /// instances, and since their IDs are distinct, none overwrites another.
        /// </summary>
        readonly static Dictionary<int, ImagePropertyList> ImagePropertyDictionary;

        static ImagePropertyGroup()
        {
            // The first three formats set no Width or Height, only a PixelFormat and IsSizeFixed,
            // so their area counts as 0 in GetImagePropertyOfSize.
            ImagePropertyList a1 = new ImagePropertyList();
            a1.ID = 4035;
            a1.Format = PixelFormat.Format16bppRgb555;
            a1.IsSizeFixed = true;
            DummyImageProperty = a1;

            ImagePropertyList a2 = new ImagePropertyList();
            a2.ID = 4036;
            a2.Format = PixelFormat.Format16bppRgb555;
            a2.IsSizeFixed = true;
            ImageProperty = a2;

            ImagePropertyList a3 = new ImagePropertyList();
            a3.ID = 4037;
            a3.Format = PixelFormat.Format16bppRgb555;
            a3.IsSizeFixed = true;
            StarterIconDefinition = a3;

            // The sized formats are all square, 16-bit Rgb555, with CropFactor 28. Only Say10Icon
            // and Say11Icon use FRV.Z with a black background and padding, and Say11Icon doubles
            // Say10Icon's size, padding and margin; the rest use FRV.I.
            ImagePropertyList a4 = new ImagePropertyList();
            a4.ID = 3041;
            a4.Height = 75;
            a4.Width = 75;
            a4.BackColor = Color.Black;
            a4.Padding = new BRV(0, 0, 4, 4);
            a4.Margin = new BRV(0, 0, 1, 0);
            a4.Format = PixelFormat.Format16bppRgb555;
            a4.Aspect = FRV.Z;
            a4.CropFactor = 28;
            Say10Icon = a4;

            ImagePropertyList a5 = new ImagePropertyList();
            a5.ID = 3141;
            a5.Height = 150;
            a5.Width = 150;
            a5.BackColor = Color.Black;
            a5.Padding = new BRV(0, 0, 8, 8);
            a5.Margin = new BRV(0, 0, 2, 0);
            a5.Format = PixelFormat.Format16bppRgb555;
            a5.Aspect = FRV.Z;
            a5.CropFactor = 28;
            Say11Icon = a5;

            ImagePropertyList a6 = new ImagePropertyList();
            a6.ID = 4040;
            a6.Height = 166;
            a6.Width = 166;
            a6.Margin = new BRV(0, 0, 2, 0);
            a6.Format = PixelFormat.Format16bppRgb555;
            a6.Aspect = FRV.I;
            a6.CropFactor = 28;
            AlbumArt1Icon = a6;

            ImagePropertyList a7 = new ImagePropertyList();
            a7.ID = 4031;
            a7.Height = 120;
            a7.Width = 120;
            a7.Format = PixelFormat.Format16bppRgb555;
            a7.Aspect = FRV.I;
            a7.CropFactor = 28;
            AlbumArt2Icon = a7;

            ImagePropertyList a8 = new ImagePropertyList();
            a8.ID = 4032;
            a8.Height = 32;
            a8.Width = 32;
            a8.Format = PixelFormat.Format16bppRgb555;
            a8.Aspect = FRV.I;
            a8.CropFactor = 28;
            SayIcon = a8;

            ImagePropertyList a9 = new ImagePropertyList();
            a9.ID = 4131;
            a9.Height = 240;
            a9.Width = 240;
            a9.Format = PixelFormat.Format16bppRgb555;
            a9.Aspect = FRV.I;
            a9.CropFactor = 28;
            RefreshIcon = a9;

            ImagePropertyList a10 = new ImagePropertyList();
            a10.ID = 4132;
            a10.Height = 64;
            a10.Width = 64;
            a10.Format = PixelFormat.Format16bppRgb555;
            a10.Aspect = FRV.I;
            a10.CropFactor = 28;
            FrolicIcon = a10;

            ImagePropertyList a11 = new ImagePropertyList();
            a11.ID = 4140;
            a11.Height = 332;
            a11.Width = 332;
            a11.Margin = new BRV(0, 0, 4, 0);
            a11.Format = PixelFormat.Format16bppRgb555;
            a11.Aspect = FRV.I;
            a11.CropFactor = 28;
            LetsDoThisIcon = a11;

            ImagePropertyList a12 = new ImagePropertyList();
            a12.ID = 3301;
            a12.Height = 22;
            a12.Width = 22;
            a12.Margin = new BRV(0, 0, 2, 0);
            a12.Format = PixelFormat.Format16bppRgb555;
            a12.Aspect = FRV.I;
            a12.CropFactor = 28;
            MessIcon = a12;

            ImagePropertyList a13 = new ImagePropertyList();
            a13.ID = 3303;
            a13.Height = 22;
            a13.Width = 22;
            a13.Margin = new BRV(0, 0, 2, 0);
            a13.Format = PixelFormat.Format16bppRgb555;
            a13.Aspect = FRV.I;
            a13.CropFactor = 28;
            StarterMarginIcon = a13;

            ImagePropertyList a14 = new ImagePropertyList();
            a14.ID = 3305;
            a14.Height = 32;
            a14.Width = 32;
            a14.Format = PixelFormat.Format16bppRgb555;
            a14.Aspect = FRV.I;
            a14.CropFactor = 28;
            StarterMessIcon = a14;

            ImagePropertyList a15 = new ImagePropertyList();
            a15.ID = 3309;
            a15.Height = 64;
            a15.Width = 64;
            a15.Format = PixelFormat.Format16bppRgb555;
            a15.Aspect = FRV.I;
            a15.CropFactor = 28;
            DefaultIcon = a15;

            ImagePropertyList a16 = new ImagePropertyList();
            a16.ID = 3311;
            a16.Height = 78;
            a16.Width = 78;
            a16.Margin = new BRV(0, 0, 2, 0);
            a16.Format = PixelFormat.Format16bppRgb555;
            a16.Aspect = FRV.I;
            a16.CropFactor = 28;
            ArtistIcon = a16;

            ImagePropertyList a17 = new ImagePropertyList();
            a17.ID = 3315;
            a17.Height = 128;
            a17.Width = 128;
            a17.Format = PixelFormat.Format16bppRgb555;
            a17.Aspect = FRV.I;
            a17.CropFactor = 28;
            WindowShoppingIcon = a17;

            ImagePropertyList a18 = new ImagePropertyList();
            a18.ID = 3319;
            a18.Height = 157;
            a18.Width = 157;
            a18.Margin = new BRV(0, 0, 3, 0);
            a18.Format = PixelFormat.Format16bppRgb555;
            a18.Aspect = FRV.I;
            a18.CropFactor = 28;
            VideoToolboxIcon = a18;

            ImagePropertyDictionary = new Dictionary<int, ImagePropertyList>();
            ImagePropertyDictionary[DummyImageProperty.ID] = DummyImageProperty;
            ImagePropertyDictionary[Say10Icon.ID] = Say10Icon;
            ImagePropertyDictionary[Say11Icon.ID] = Say11Icon;
            ImagePropertyDictionary[AlbumArt1Icon.ID] = AlbumArt1Icon;
            ImagePropertyDictionary[AlbumArt2Icon.ID] = AlbumArt2Icon;
            ImagePropertyDictionary[SayIcon.ID] = SayIcon;
            ImagePropertyDictionary[StarterIconDefinition.ID] = StarterIconDefinition;
            ImagePropertyDictionary[LetsDoThisIcon.ID] = LetsDoThisIcon;
            ImagePropertyDictionary[RefreshIcon.ID] = RefreshIcon;
            ImagePropertyDictionary[FrolicIcon.ID] = FrolicIcon;
            ImagePropertyDictionary[ImageProperty.ID] = ImageProperty;
            ImagePropertyDictionary[MessIcon.ID] = MessIcon;
            ImagePropertyDictionary[StarterMarginIcon.ID] = StarterMarginIcon;
            ImagePropertyDictionary[StarterMessIcon.ID] = StarterMessIcon;
            ImagePropertyDictionary[DefaultIcon.ID] = DefaultIcon;
            ImagePropertyDictionary[ArtistIcon.ID] = ArtistIcon;
            ImagePropertyDictionary[WindowShoppingIcon.ID] = WindowShoppingIcon;
            ImagePropertyDictionary[VideoToolboxIcon.ID] = VideoToolboxIcon;
        }

		/// <summary>
		/// Collects the thumbnail formats of the device together with those already present in its thumbnail folder.
		/// </summary>
		/// <returns>Copies of the thumbnail formats found.</returns>
		public static ImagePropertyList[] ThumbailsAlbum(string dev, Version device, RVL desiredFolder)
        {
            // Starts from the device's standard formats, then adds any table format whose ID names
            // a file in desiredFolder. Thumbnails already on the device therefore stay in the set
            // even when All would not list them.
            Dictionary<int, ImagePropertyList> items = new Dictionary<int, ImagePropertyList>();

            ImagePropertyList[] all = All(dev, device);
            ImagePropertyList p;
            for (int i = 0; i < all.Length; i++)
            {
                p = all[i];
                items[p.ID] = p;
            }

            // A file counts only when its name without extension parses as an int that is a known
            // ID not yet included. Example: a file named 4040 adds AlbumArt1Icon for a device
            // whose list lacks it, while names such as abc or an unknown 9999 add nothing.
            string[] thmbs = desiredFolder.BL(DAV.I(148149));
            string thmb;
            for (int i = 0; i < thmbs.Length; i++)
            {
                try
                {
                    thmb = Path.GetFileNameWithoutExtension(thmbs[i]);
                    int id;
                    if (int.TryParse(thmb, out id))
                    {
                        if (!items.ContainsKey(id))
                        {
                            ImagePropertyList pp;
                            if (ImagePropertyDictionary.TryGetValue(id, out pp))
                            {
                                items[id] = pp;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one file is logged as a warning, and the loop goes on with the
                    // next file.
                    JKN.I(string.Format(DAV.I(148194), ex.Message), MKN.Warning);
                }
            }

            // Clones are returned so callers can change them without touching the shared table.
            // Their order follows Dictionary enumeration, which is not a documented order.
            ImagePropertyList[] values = new ImagePropertyList[items.Count];
            int i1 = 0;
            foreach (ImagePropertyList val in items.Values)
            {
                values[i1] = val.Clone();
                i1++;
            }
            return values;
        }

        /// <summary>
        /// fixes the number of thumbnail album arts per device
        /// </summary>
        /// <returns>An array of widths and heights of thumbnail templates</returns>
        public static ImagePropertyList[] All(string dev, Version device)
        {
            // The first matching device-name prefix picks the set, so the order of the checks
            // decides which set a name matching two prefixes gets. A name matching no prefix gets
            // the same four formats as the last listed prefix.
            List<ImagePropertyList> All = new List<ImagePropertyList>();
            if (dev.StartsWith(DAV.I(148271)))
            {
                All.Add(ImageProperty);
                All.Add(Say10Icon);
                All.Add(AlbumArt1Icon);
                All.Add(AlbumArt2Icon);
                All.Add(SayIcon);
            }
            else if (dev.StartsWith(DAV.I(148286)))
            {
                All.Add(DummyImageProperty);
                All.Add(Say10Icon);
                All.Add(AlbumArt1Icon);
                All.Add(AlbumArt2Icon);
                All.Add(SayIcon);
            }
            else if (dev.StartsWith(DAV.I(148297)) || dev.StartsWith(DAV.I(148308)))
            {
                All.Add(StarterIconDefinition);
                All.Add(Say11Icon);
                All.Add(LetsDoThisIcon);
                All.Add(AlbumArt2Icon);
                All.Add(RefreshIcon);
                All.Add(FrolicIcon);
            }
            else if (dev.StartsWith(DAV.I(148319)))
            {
                All.Add(DummyImageProperty);
                All.Add(Say11Icon);
                All.Add(AlbumArt2Icon);
                All.Add(RefreshIcon);
            }
            else
            {
                All.Add(DummyImageProperty);
                All.Add(Say11Icon);
                All.Add(AlbumArt2Icon);
                All.Add(RefreshIcon);
            }
            return All.ToArray();
        }

        /// <summary>
        /// Finds the thumbnail format whose area is closest to the given size.
        /// </summary>
        /// <param name="width">thumbnail width</param>
        /// <param name="height">thumbnail height</param>
        /// <returns>the closest thumbnail format, or null if none is defined</returns>
        public static ImagePropertyList GetImagePropertyOfSize(int width, int height)
        {
            // Compares areas, not sides. An exact match ends the search; otherwise the smallest
            // absolute difference wins, and because only a strictly smaller difference replaces
            // the match, the first such entry in enumeration order wins ties. Example: 100 × 100 =
            // 10000 is closest to ArtistIcon's 78 × 78 = 6084 (difference 3916), ahead of 75 × 75
            // (4375) and 120 × 120 (4400).
            int mindif = int.MaxValue;
            int size = height * width;
            ImagePropertyList match = null;
            if (ImagePropertyDictionary != null)
            {
                foreach (object item in ImagePropertyDictionary.Values)
                {
                    ImagePropertyList p = HEV.I(item);
                    int s = Math.Abs(p.Height * p.Width - size);
                    if (s == 0)
                    {
                        match = p;
                        break;
                    }
                    if (s < mindif)
                    {
                        match = p;
                        mindif = s;
                    }
                }
            }
            return match;
        }

        /// <summary>
        /// Direct lookup by ID. TryGetValue leaves the out value null for an unknown ID, so the
        /// caller gets null rather than an exception, and a found entry is the shared instance
        /// itself.
        /// </summary>
        public static ImagePropertyList GetImagePropertyOfType(int second)
        {
            ImagePropertyList var;
            bool r = ImagePropertyDictionary.TryGetValue(second, out var);
            return var;
        }
    }
}

#pragma warning disable 0169 // Never used Field or Method
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Syromex.Common.Device;
using Syromex.Multimedia.IO.Device.iOS;
using Syromex.Multimedia.MetaTags;
using Syromex.Multimedia.WsMediaInfo;
using Syromex.Common;
using MediaCategoryType = ZALRELIN.Device.MediaCategoryType;
namespace Syromex.Multimedia.IO.Device.iOS
{
	internal class SSV : MMV
	{

		/// <summary>
		/// Relative device folder for artwork files. It is created on first use if missing.
		/// </summary>
		private const string ArtworkFolder = "Airlock/Media/Artwork/";

		private const string MusicFolder = "iTunes_Control/Music/";

		protected string artworkPath;

		/// <summary>
		/// Set by ack only when the item is marked Insert; otherwise it stays null.
		/// </summary>
		private FRX insertRecord;

		private FRX albumRecord;

		private FRX artistRecord;

		/// <summary>
		/// Set by ack only when the item is marked Update.
		/// </summary>
		private FRX updateRecord;

		protected bool completed;

		/// <summary>
		/// Artwork supplied up front. When null, ExportArtwork falls back to IDN.I, and the insert
		/// and update records assign no new artwork id.
		/// </summary>
		protected byte[] artworkData;

		protected bool isIos9OrLater;

		private int iosMajorVersion;

		public SSV(object parent, NVV item, OMN localDc, KDN itunesDc, ZALRELIN.Device.SyncCompletedHandler sch, object userState, ZALRELIN.Device.SyncItemCompletedHandler sich, SRN option) :
			base(parent, item, localDc, itunesDc, sch, userState, sich, option)
		{
			iosMajorVersion = 9;
			iosMajorVersion = item.JU.JU.ZW.I.I.Major;
			// A major version of 8 gives false; 9 and above give true.
			isIos9OrLater = iosMajorVersion >= 9;
		}

		public SSV(object parent, NVV item, ZALRELIN.Device.SyncItemCompletedHandler sich, object userState) :
			base(parent, item, null, null, null, userState, sich, SRN.Itunes)
		{
			iosMajorVersion = 9;
			iosMajorVersion = item.JU.JU.ZW.I.I.Major;
			isIos9OrLater = iosMajorVersion >= 9;
		}

		/// <summary>
		/// The &amp; operator is not short-circuiting, so base.I always runs even when artwork
		/// export fails; a failure still makes the overall result false.
		/// </summary>
		protected override bool I(object parameter)
		{
			bool result = true;
			if (wv != null)
			{
				// An empty path is filled from the item's own path before export.
				if (string.IsNullOrEmpty(base.YV))
				{
					if (!string.IsNullOrEmpty(defaultItem.TL))
					{
						base.YV = defaultItem.TL;
					}
				}
				RVL details = wv.I;
				// Export runs only when base.ZL is false; otherwise result stays true.
				if (!base.ZL)
				{
					result = ExportArtwork(details);
				}
				// ExportArtwork sets artworkPath before it writes, so a write that fails part-way
				// still leaves a path for QL to act on.
				if (!result)
				{
					if (!string.IsNullOrEmpty(artworkPath))
					{
						details.QL(artworkPath);
					}
				}
			}
			return result & base.I(parameter);
		}


		/// <summary>
		/// Tags are written straight into the item's stream. Returns true after Save, or false once
		/// any exception has been logged.
		/// </summary>
		private bool WriteMetaTags()
		{
			StreamFileAbstraction mscfile;
			MetaTag tag;
			try
			{
				using (Stream stream = defaultItem.YL(AKN.ReadWrite, FileOptions.RandomAccess))
				{
					// Wrapping the open stream lets the tag library read and write the same
					// stream, without reopening the file by name.
					mscfile = new StreamFileAbstraction(defaultItem.TL, stream);
					using (AbstractMetaFile file = AbstractMetaFile.Create(mscfile))
					{
						tag = file.Tag;
						tag.Title = defaultItem.DW;
						tag.Performers = new string[] { defaultItem.LI };
						tag.Album = defaultItem.WI;
						tag.Genres = new string[] { defaultItem.QI };
						tag.Year = (uint)defaultItem.BI;
						tag.Track = (uint)defaultItem.XK;
						// A picture is set only for non-empty artwork; null or zero-length data
						// leaves the existing pictures untouched.
						if (artworkData != null)
						{
							if (artworkData.Length > 0)
							{
								tag.Pictures = new Picture[] { new Picture(new ByteVector(artworkData)) };
							}
						}
						file.Save();
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				JKN.Z(DAV.I(24964), ex);
			}


			return false; //Defalut to return false.
		}

		/// <summary>
		/// Decodes the bytes, scales them with LEN.I and re-encodes the result as PNG. Returns null
		/// on any exception or when LEN.I returns null, and callers then keep the original bytes.
		/// </summary>
		private byte[] ResizeArtwork(byte[] arraryByte, Size specialSize)
		{
			try
			{

				Bitmap artMsg;
				using (MemoryStream us = new MemoryStream(arraryByte))
				{
					using (Image image = Image.FromStream(us))
					{
						artMsg = LEN.I(image, specialSize, WEN.HighQuality, true);
					}
				}
				if (artMsg != null)
				{
					// The scaled bitmap is disposed here once its PNG bytes are copied out.
					using (artMsg)
					{
						using (MemoryStream input = new MemoryStream())
						{
							artMsg.Save(input, ImageFormat.Png);
							return input.ToArray();
						}
					}
				}
			}
			catch (Exception ex)
			{
				JKN.Z(DAV.I(25023), ex);
			}

			return null;
		}

		/// <summary>
		/// Returns true when there is no artwork at all, so a missing image is not treated as a
		/// failure. It returns false only when creating or writing the file throws.
		/// </summary>
		private bool ExportArtwork(RVL details)
		{
			bool result = true;
			byte[] artbyte = artworkData;

			if (artbyte == null)
			{
				if (defaultItem.JU != null)
				{
					artbyte = IDN.I(defaultItem.JU);
				}
			}
			if (artbyte != null)
			{
				if (!details.PL(ArtworkFolder))
				{
					details.SL(ArtworkFolder);
				}
				try
				{
					// The file name comes from NW, so the artwork file follows whatever id NW
					// reports at this point.
					artworkPath = BTV.I(ArtworkFolder, NW);
					// Resizing applies only on major version 8 and up. Movies get 200x300 and
					// podcasts 200x200; other categories are written at their original size.
					if (wv.I.I.Major >= 8)
					{
						byte[] resizeimagebytes;
						switch (defaultItem.DI)
						{
							case MediaCategoryType.Movie:
								resizeimagebytes = ResizeArtwork(artbyte, new Size(200, 300));
								if (resizeimagebytes != null)
								{
									artbyte = resizeimagebytes;
								}
								break;
							case MediaCategoryType.Podcast:
								resizeimagebytes = ResizeArtwork(artbyte, new Size(200, 200));
								if (resizeimagebytes != null)
								{
									artbyte = resizeimagebytes;
								}
								break;

						}
					}
					using (Stream stream = details.BL(artworkPath))
					{
						stream.Write(artbyte, 0, artbyte.Length);
					}
					result = true;
				}
				catch (Exception e)
				{
					JKN.Z(DAV.I(25135), e);
					result = false;
				}
			}
			return result;
		}


		/// <summary>
		/// Copies the local file to a newly chosen device path. On success the item gets one fresh
		/// id, stored in three places, and both path fields switch to the device path.
		/// </summary>
		public bool EV(RVL details)
		{
			string localFile = defaultItem.TL;
			string filePath = get_netPath(details, defaultItem.AL);
			bool result = details.QL(localFile, filePath);
			if (result)
			{
				long variant = VIV.adk();
				((RMV)this).YV = variant;
				defaultItem.NL = variant;
				defaultItem.JT = variant;
				// base.YV is reassigned before defaultItem.TL, so the next line resolves
				// defaultItem through FHV.I using the new path.
				base.YV = filePath;
				defaultItem.TL = filePath;
			}
			return result;

		}

		/// <summary>
		/// The local file's extension is kept, e.g. a local ".m4a" gives a device name ending in
		/// ".m4a".
		/// </summary>
		protected string get_netPath(RVL details, string localfile)
		{
			// Creates the VIV.Z() subfolder under the music folder if it does not exist yet.
			string dstPath = BTV.I("iTunes_Control/Music/", VIV.Z());
			if (!details.PL(dstPath))
			{
				details.SL(dstPath);
			}

			string str = VIV.I();
			string str2 = Path.GetExtension(localfile);
			string filePath;
			// Keeps drawing new VIV.I() names until OL reports the candidate path as false, which
			// yields a path that is not already taken.
			while (true)
			{
				str = VIV.I();
				filePath = OYV.I(dstPath, DAV.I(7474), str, str2);
				if (!details.OL(filePath))
				{
					break;
				}

			}
			return filePath;

		}

		protected long acj()
		{
			return defaultItem.aci();
		}

		/// <summary>
		/// Album runs before artist, and both run before the insert or update record. They set
		/// item.JU/WI and item.AU/LI, which the later record copies. Items marked neither Insert
		/// nor Update get only album and artist records.
		/// </summary>
		public void ack()
		{
			NVV item = defaultItem;
			albumRecord = CreateAlbumRecord(item);
			artistRecord = CreateArtistRecord(item);
			RKQ item2 = item.WY;
			if (item2 == RKQ.Insert)
			{
				insertRecord = CreateInsertRecord(item);
			}
			else if (item2 == RKQ.Update)
			{
				updateRecord = CreateUpdateRecord(item);
			}
		}

		/// <summary>
		/// Builds a root record with four child records and fills them from the item. Several item
		/// fields are filled with fallback values on the way.
		/// </summary>
		internal FRX CreateInsertRecord(NVV item)
		{
			FRX controller = new FRX();
			FRX dstController = new FRX();
			FRX plinfoController = new FRX();
			FRX soController = new FRX();
			FRX songController = new FRX();
			controller.Add(DAV.I(25221), dstController);
			controller.Add(DAV.I(25248), plinfoController);
			controller.Add(DAV.I(25257), soController);
			controller.Add(DAV.I(25278), songController);
			controller.I(DAV.I(24475), DAV.I(25295));
			controller.Add(DAV.I(24519), item.NL);
			if (defaultDC.JU.ZW.I.I.Major >= 10)
			{
				// True only when every bit of the category value is also set in 6018. For example
				// a value of 2 passes and a value of 1 fails.
				if (((int)item.DI & 6018) == ((int)item.DI))
				{
					FRX list = new FRX();
					controller.Add(DAV.I(25320), list);
					list.Add(DAV.I(25341), 1);
				}
			}
			int iMediaKind;
			// The two listed AU values map straight to a kind. Any other value falls back on the
			// category: Movie, VoiceMemo and TVShow give 502, everything else 301.
			switch (item.AU)
			{
				case 859918413:
					iMediaKind = 301;
					break;
				case 541278529:
					iMediaKind = 502;
					break;
				default:
					if (item.DI == MediaCategoryType.Movie || item.DI == MediaCategoryType.VoiceMemo || item.DI == MediaCategoryType.TVShow)
					{
						iMediaKind = 502;
					}
					else
					{
						iMediaKind = 301;
					}
					break;
			}
			dstController.Add(DAV.I(25376), iMediaKind);
			// Integer division truncates, e.g. 2500 gives 2.
			dstController.Add(DAV.I(25401), item.SK / 1000);
			dstController.Add(DAV.I(25418), item.VK);
			if (item.DI != MediaCategoryType.TVShow && item.DI != MediaCategoryType.VoiceMemo &&
				((int)item.LW & 2) == 2)
			{
				plinfoController[DAV.I(25441)] = true;
			}

			if (!String.IsNullOrEmpty(item.CU))
			{
				plinfoController[DAV.I(25458)] = item.CU;
			}

			MediaCategoryType mediaType = item.DI;
			switch (mediaType)
			{
				case MediaCategoryType.Music:
					plinfoController[DAV.I(25475)] = true;
					break;
				case MediaCategoryType.ITunesU:
					plinfoController.Add(DAV.I(25490), true);
					if (!String.IsNullOrEmpty(item.CU))
					{
						plinfoController[DAV.I(25458)] = item.CU;
					}
					break;
				case MediaCategoryType.Movie:
					plinfoController[DAV.I(25441)] = true;
					plinfoController.Add(DAV.I(25517), true);
					plinfoController.Add(DAV.I(25552), true);
					break;
				case MediaCategoryType.Ringtone:
					plinfoController.Add(DAV.I(25593), true);
					FRX ringtoneinfoController = new FRX();
					controller.Add(DAV.I(25614), ringtoneinfoController);
					// A ringtone always gets this date key, taken from UE when XHV.I accepts it
					// and from the current time otherwise. Audiobooks below get it only from UE.
					if (XHV.I(item.UE, DateTime.MinValue))
					{
						ringtoneinfoController.Add(DAV.I(25639), GYN.PL(item.UE));
					}
					else
					{
						ringtoneinfoController.Add(DAV.I(25639), GYN.PL(DateTime.Now));
					}
					if (String.IsNullOrEmpty(item.CU))
					{
						item.CU = item.WI;

					}
					ringtoneinfoController.I(DAV.I(25458), item.CU);
					break;
				case MediaCategoryType.Audiobook:
					plinfoController.Add(DAV.I(25666), true);
					FRX audiobookInfo = new FRX();
					controller.Add(DAV.I(25614), audiobookInfo);
					if (XHV.I(item.UE, DateTime.MinValue))
					{
						audiobookInfo.Add(DAV.I(25639), GYN.PL(item.UE));
					}
					if (String.IsNullOrEmpty(item.CU))
					{
						item.CU = item.WI;

					}
					audiobookInfo.I(DAV.I(25458), item.CU);
					break;
				case MediaCategoryType.Podcast:
					plinfoController.Add(DAV.I(25689), true);
					plinfoController.Add(DAV.I(25552), true);
					plinfoController.Add(DAV.I(25517), true);
					if (String.IsNullOrEmpty(item.RK))
					{
						item.RK = item.DW;
					}
					plinfoController.Add(DAV.I(25710), item.CE);
					break;
				case MediaCategoryType.VoiceMemo:
					plinfoController.Add(DAV.I(25737), true);
					break;
				case MediaCategoryType.TVShow:
					plinfoController.Add(DAV.I(25766), true);
					plinfoController.Add(DAV.I(25517), true);
					plinfoController.Add(DAV.I(25552), true);
					break;
			}
			// Empty fields take fallbacks in order. RK is filled from DW before KU is copied from
			// RK, so an empty KU can end up holding DW.
			if (item.DI == MediaCategoryType.Audiobook || item.DI == MediaCategoryType.Ringtone)
			{
				if (String.IsNullOrEmpty(item.RK))
				{
					item.RK = item.DW;

				}
				if (String.IsNullOrEmpty(item.GU))
				{
					item.GU = item.WI;

				}
				if (String.IsNullOrEmpty(item.YU))
				{
					item.YU = item.LI;

				}
				if (String.IsNullOrEmpty(item.KU))
				{
					item.KU = item.RK;

				}
				if (String.IsNullOrEmpty(item.EU))
				{
					item.EU = item.MK;

				}
				if (String.IsNullOrEmpty(item.ZU))
				{
					item.ZU = item.ZU;
				}
			}
			string uitem1 = item.WI;
			plinfoController.I(DAV.I(24863), uitem1);
			string uitem2 = item.RK;
			plinfoController.I(DAV.I(25793), uitem2);
			if (item.JU != 0L)
			{
				plinfoController.Add(DAV.I(25818), item.JU);

			}
			string uitem3 = item.LI;
			plinfoController.I(DAV.I(24874), uitem3);
			if (item.AU != 0L)
			{
				plinfoController.Add(DAV.I(25837), item.AU);

			}
			// A new artwork id is drawn only when artwork is present and JU is null or all zeros;
			// for example "000" trims to empty.
			if (artworkData != null)
			{
				if (item.JU == null || String.IsNullOrEmpty(item.JU.TrimStart(new char[] { '0' })))
				{
					item.JU = acj().ToString();
				}
			}
			long result = 0L;
			// If TryParse fails, result is set to 0, so the key is still added with 0.
			long.TryParse(item.JU, out result);
			plinfoController.Add(DAV.I(25858), result);
			if (!String.IsNullOrEmpty(item.HU))
			{
				plinfoController.I(DAV.I(25891), item.HU);
			}
			plinfoController.I(DAV.I(25910), item.TU);
			plinfoController.I(DAV.I(25925), item.MK);
			plinfoController.Add(DAV.I(24661), item.QW);
			// This key is left out when the item is marked Insert.
			if (item.WY != RKQ.Insert)
			{
				plinfoController.Add(DAV.I(24686), item.BW);
			}
			if (XHV.I(item.UE, DateTime.MinValue))
			{
				plinfoController.Add(DAV.I(25639), item.UE);
			}
			if (XHV.I(item.IK, DateTime.MinValue))
			{
				plinfoController.Add(DAV.I(25942), item.IK);
			}
			plinfoController.I(DAV.I(25971), item.BT);
			plinfoController.Add(DAV.I(25994), item.TK);
			plinfoController.Add(DAV.I(26015), item.AK);
			plinfoController.I(DAV.I(24887), item.QI);
			plinfoController.I(DAV.I(26038), item.FU);
			if (!String.IsNullOrEmpty(item.DW))
			{
				plinfoController.I(DAV.I(26055), item.DW);
			}
			plinfoController.I(DAV.I(26066), item.ZU);
			plinfoController.I(DAV.I(26085), item.GU);
			plinfoController.I(DAV.I(26106), item.YU);
			plinfoController.I(DAV.I(26129), item.KU);
			plinfoController.I(DAV.I(26164), item.EU);
			// Scaled up by 1000, the opposite of the SK division above, e.g. 3 gives 3000.
			plinfoController.Add(DAV.I(26191), (int)item.FN * 1000);
			plinfoController.Add(DAV.I(26218), item.NK);
			plinfoController.Add(DAV.I(26241), item.XK);
			plinfoController.Add(DAV.I(26266), item.BI);
			// The date child record is added only when at least one of the two dates passes XHV.I.
			// Each date inside it is converted with GYN.PL.
			if (XHV.I(item.UE, DateTime.MinValue) || XHV.I(item.IK, DateTime.MinValue))
			{
				FRX mgdate = new FRX();
				controller.Add(DAV.I(26275), mgdate);
				if (XHV.I(item.UE, DateTime.MinValue))
				{
					mgdate.Add(DAV.I(25639), GYN.PL(item.UE));
				}
				if (XHV.I(item.IK, DateTime.MinValue))
				{
					mgdate.Add(DAV.I(25942), GYN.PL(item.IK));
				}
			}
			// On major 10 and later the value is BK + 1, otherwise a bool. BK = 0 gives 1 or
			// false; BK = 2 gives 3 or true.
			if (defaultDC.JU.ZW.I.I.Major >= 10)
			{
				soController.Add(DAV.I(26296), item.BK + 1);
			}
			else
			{
				soController.Add(DAV.I(26296), item.BK > 0);
			}
			soController.Add(DAV.I(26327), item.FK);
			soController.Add(DAV.I(26362), item.BK);
			soController.Add(DAV.I(26393), item.GK);
			soController.Add(DAV.I(26428), item.ZK);
			soController.Add(DAV.I(26459), item.WK);
			songController.I(DAV.I(26482), GetCategoryName(item.DI));

			return controller;
		}

		/// <summary>
		/// Builds an update record. The same fallbacks as the insert path are applied to every
		/// category. Values are copied from the record in item.JU, and only keys present there
		/// reach the target.
		/// </summary>
		private FRX CreateUpdateRecord(NVV item)
		{
			FRX controller = new FRX();
			FRX dstController = new FRX();
			controller.Add(DAV.I(25248), dstController);
			if (String.IsNullOrEmpty(item.RK))
			{
				item.RK = item.DW;
			}
			if (String.IsNullOrEmpty(item.GU))
			{
				item.GU = item.WI;

			}

			if (String.IsNullOrEmpty(item.YU))
			{
				item.YU = item.LI;

			}

			if (String.IsNullOrEmpty(item.KU))
			{
				item.KU = item.RK;

			}

			if (String.IsNullOrEmpty(item.EU))
			{
				item.EU = item.MK;

			}

			if (String.IsNullOrEmpty(item.ZU))
			{
				item.ZU = item.ZU;
			}

			FRX plinfoList = item.JU;
			CopyValue(dstController, DAV.I(26055), plinfoList, DAV.I(26491));
			CopyValue(dstController, DAV.I(25818), plinfoList, DAV.I(26502));
			CopyValue(dstController, DAV.I(25837), plinfoList, DAV.I(26517));
			CopyValue(dstController, DAV.I(25793), plinfoList, DAV.I(24452));
			CopyValue(dstController, DAV.I(24863), plinfoList, DAV.I(24441));
			CopyValue(dstController, DAV.I(24887), plinfoList, DAV.I(26534));
			CopyValue(dstController, DAV.I(24874), plinfoList, DAV.I(26545));
			CopyValue(dstController, DAV.I(26218), plinfoList, DAV.I(26558));
			CopyValue(dstController, DAV.I(26241), plinfoList, DAV.I(26579));
			CopyValue(dstController, DAV.I(26266), plinfoList, DAV.I(26602));
			CopyValue(dstController, DAV.I(26066), plinfoList, DAV.I(26611));
			CopyValue(dstController, DAV.I(26085), plinfoList, DAV.I(26630));
			CopyValue(dstController, DAV.I(26106), plinfoList, DAV.I(26649));
			CopyValue(dstController, DAV.I(26129), plinfoList, DAV.I(26670));
			CopyValue(dstController, DAV.I(26164), plinfoList, DAV.I(26701));
			bool assignId = true;
			// A new id is assigned only when artwork is present and JU is null or all zeros. With
			// artwork null, or with JU "0042" (which trims to "42"), the current JU is kept.
			if (artworkData == null || item.JU != null)
			{
				if (artworkData == null)
				{
					assignId = false;
				}
				else if (item.JU != null && !String.IsNullOrEmpty(item.JU.TrimStart(new char[] { '0' })))
				{
					assignId = false;
				}
			}
			if (assignId)
			{
				item.JU = acj().ToString();

			}
			long result = 0L;
			long.TryParse(item.JU, out result);
			dstController.Add(DAV.I(25858), result);
			dstController.Add(DAV.I(24686), DateTime.Now);
			controller.I(DAV.I(24475), DAV.I(26726));
			controller.Add(DAV.I(24519), item.JT);
			return controller;
		}

		/// <summary>
		/// Copies one value under a new key. A value that DL returns as null is skipped, so the
		/// target never holds that key with null.
		/// </summary>
		private void CopyValue(FRX target, string key, FRX source, string sourceKey)
		{
			object value = source.DL(sourceKey, OAV.I);
			if (value != null)
			{
				target.Add(key, value);
			}
		}

		/// <summary>
		/// Looks the artist up by name and creates a database entry only when none exists. A record
		/// is built only for a newly created entry; otherwise the initial LYV.I value is returned.
		/// </summary>
		private FRX CreateArtistRecord(NVV item)
		{
			FRX record = LYV.I;
			string name = item.LI;
			if (string.IsNullOrEmpty(name))
			{
				// Only podcasts fall back to the title; other categories with no artist name are
				// skipped entirely.
				if (item.DI == MediaCategoryType.Podcast)
				{
					name = item.DW;
				}
				else
				{
					name = string.Empty;
				}
			}
			if (!string.IsNullOrEmpty(name))
			{
				TIV entry = QYV.I;
				VNP database = BYV.I(defaultDC);
				if (database != null)
				{
					JIV artists = VYV.I(database.LX);
					entry = artists.UQ(name);
					if (entry == null)
					{
						XOV kind = XOV.I;
						switch (item.DI)
						{
							case MediaCategoryType.Audiobook:
								kind = XOV.LL;
								break;
							case MediaCategoryType.Podcast:
								kind = XOV.DL;
								break;
							case MediaCategoryType.Ringtone:
								kind = XOV.Z;
								break;
						}
						entry = new TIV(VIV.adk(), name, HIV.Z, kind, string.Empty);
						artists.Add(entry);
						record = CreateArtistEntry(entry);
						entry.DH();
					}
				}
				// When an entry exists, the item takes its id and stored name, so later records
				// use the database's spelling.
				if (entry != null)
				{
					item.AU = entry.NL;
					item.LI = entry.DW;
				}
			}
			return record;
		}

		/// <summary>
		/// Follows the same steps as CreateArtistRecord, for albums. Audiobook, Ringtone, ITunesU
		/// and Podcast items without an album name use the title instead.
		/// </summary>
		private FRX CreateAlbumRecord(NVV item)
		{
			FRX record = LYV.I;
			string name = item.WI;
			if (string.IsNullOrEmpty(name))
			{
				if (item.DI == MediaCategoryType.Audiobook || item.DI == MediaCategoryType.Ringtone ||
					item.DI == MediaCategoryType.ITunesU || item.DI == MediaCategoryType.Podcast)
				{
					name = item.DW;
				}
				else
				{
					name = string.Empty;
				}
			}
			if (!string.IsNullOrEmpty(name))
			{
				TIV entry = QYV.I;
				VNP database = BYV.I(defaultDC);
				if (database != null)
				{
					JIV albums = VYV.I(database.WX);
					entry = albums.UQ(name);
					if (entry == null)
					{
						XOV kind = XOV.I;
						switch (item.DI)
						{
							case MediaCategoryType.Audiobook:
								kind = XOV.LL;
								// CU is copied from WI before WI is replaced by the entry name
								// below.
								item.CU = item.WI;
								break;
							case MediaCategoryType.Podcast:
								kind = XOV.DL;
								break;
							case MediaCategoryType.Ringtone:
								kind = XOV.Z;
								item.CU = item.WI;
								break;
						}
						entry = new TIV(VIV.adk(), name, HIV.I, kind, item.CU);
						albums.Add(entry);
						record = CreateAlbumEntry(entry);
						entry.DH();
					}
				}
				if (entry != null)
				{
					item.JU = entry.NL;
					item.WI = entry.DW;
					// A ringtone album found with an empty JU is changed between GG and YG so that
					// JU takes the album name. A record is then built for that change.
					if (record == null)
					{
						if (item.DI == MediaCategoryType.Ringtone)
						{
							if (string.IsNullOrEmpty(entry.JU))
							{
								entry.GG();
								entry.JU = entry.DW;
								entry.YG();
								record = CreateAlbumEntry(entry);
								entry.DH();
							}
						}
					}
				}
			}
			return record;
		}

		/// <summary>
		/// The operation key depends on the entry's WY. Any WY other than Insert, Update or Delete
		/// leaves the record without an operation key.
		/// </summary>
		private FRX CreateAlbumEntry(TIV litem)
		{
			FRX controller = new FRX();
			FRX controller2 = new FRX();
			controller.Add(DAV.I(24863), controller2);
			switch (litem.WY)
			{
				case RKQ.Insert:
					controller.I(DAV.I(24475), DAV.I(26751));
					break;
				case RKQ.Update:
					controller.I(DAV.I(24475), DAV.I(26776));
					break;
				case RKQ.Delete:
					controller.I(DAV.I(24475), DAV.I(26801));
					break;
			}
			controller.Add(DAV.I(24519), litem.NL);
			controller2.I(DAV.I(25458), litem.JU);
			controller2.Add(DAV.I(26482), (int)litem.YP);
			controller2.I(DAV.I(24713), litem.DW);
			return controller;
		}

		/// <summary>
		/// Has the same shape as CreateAlbumEntry but sets no JU value in the child record.
		/// </summary>
		private FRX CreateArtistEntry(TIV litem)
		{
			FRX controller = new FRX();
			FRX controller2 = new FRX();
			controller.Add(DAV.I(24874), controller2);
			switch (litem.WY)
			{
				case RKQ.Insert:
					controller.I(DAV.I(24475), DAV.I(26826));
					break;
				case RKQ.Update:
					controller.I(DAV.I(24475), DAV.I(26853));
					break;
				case RKQ.Delete:
					controller.I(DAV.I(24475), DAV.I(26880));
					break;
			}
			controller.Add(DAV.I(24519), litem.NL);
			controller2.Add(DAV.I(26482), (int)litem.YP);
			controller2.I(DAV.I(24713), litem.DW);
			return controller;
		}

		private string GetCategoryName(MediaCategoryType mt)
		{
			switch (mt)
			{
				case MediaCategoryType.Music:
					return DAV.I(22942);
				case MediaCategoryType.Ringtone:
					return DAV.I(22132);
				case MediaCategoryType.VoiceMemo:
					return DAV.I(26976);
				case MediaCategoryType.Podcast:
					return DAV.I(26999);
				case MediaCategoryType.ITunesU:
					return DAV.I(26907);
				case MediaCategoryType.Audiobook:
					return DAV.I(26928);
				// Movie and TVShow share one name; categories not listed get the default.
				case MediaCategoryType.Movie:
				case MediaCategoryType.TVShow:
					return DAV.I(26945);
				default:
					return DAV.I(27014);
			}
		}

		public NVV defaultItem
		{
			get
			{
				return FHV.I(base.YV);
			}
		}

		public LSV defaultDC
		{
			get
			{
				return defaultItem.JU;
			}
		}

		/// <summary>
		/// When QT is set, JT is reported as a string instead of the base value. ExportArtwork uses
		/// this value to name the artwork file.
		/// </summary>
		public override string NW
		{
			get
			{
				NVV item = defaultItem;
				if (item.QT != null)
				{
					return item.JT.ToString();
				}
				return base.NW;
			}
		}

		public bool Completed
		{
			get
			{
				return completed;
			}
		}

		public string ArtworkPath
		{
			get
			{
				return artworkPath;
			}
		}

		public FRX InsertRecord
		{
			get
			{
				return insertRecord;
			}
		}

		public FRX ArtistRecord
		{
			get
			{
				return artistRecord;
			}
		}

		public FRX AlbumRecord
		{
			get
			{
				return albumRecord;
			}
		}

		public FRX UpdateRecord
		{
			get
			{
				return updateRecord;
			}
		}

		/// <summary>
		/// Lets the tag library use an already open stream.
		/// </summary>
		protected class StreamFileAbstraction : AbstractMetaFile.IFileAbstraction
		{

			private string name;

			private Stream stream;

			private long startPosition;

			public StreamFileAbstraction(string filePath, Stream stream)
			{
				name = filePath;
				this.stream = stream;
				// The position at construction is saved so every ReadStream call rewinds to it.
				startPosition = stream.Position;
			}

			public string Name {
				get {
					return name;
				}
			}

			public Stream ReadStream {
				get {
					stream.Position = startPosition;
					return stream;
				}
			}

			/// <summary>
			/// Unlike ReadStream, the position is left wherever the library put it.
			/// </summary>
			public Stream WriteStream {
				get {
					return stream;
				}
			}

			/// <summary>
			/// Does nothing, so the stream stays open until the caller's using block disposes it.
			/// </summary>
			public void CloseStream(Stream stream)
			{
			}
		}
	}
}

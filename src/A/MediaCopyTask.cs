using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using Syromex.Multimedia.MetaTags;
using MediaCategoryType = ZALRELIN.Device.MediaCategoryType;

namespace A
{
	/// <summary>
	/// 复制单个媒体到iPod.
	/// </summary>
	internal class MediaCopyTask : TXF
	{
		private const string PHOTOFILE = "Airlock/Media/Artwork/";

		/// <summary>
		/// 普通音乐存放路径
		/// </summary>
		private const string iOS4PCLMusicPath = "iTunes_Control/Music/";

		/// <summary>
		/// 振铃音上传是放在该目录下的
		/// </summary>
		private const string RINGTONEDIR = "iTunes_Control/Ringtones/";

		private const string RECORDINGS = "Recordings";

		protected string _imagePath;
		/// <summary>
		/// GenerateInfo fills the four dictionaries, and the public properties expose them.
		/// _dicMedia is set only for TRACK kinds and _dicPodcast only for PODCAST kinds; each stays
		/// null until GenerateInfo runs.
		/// </summary>
		private TQK _dicMedia;
		private TQK _dicAlbum;
		private TQK _dicArtist;
		private TQK _dicPodcast;
		protected bool _completeSync;
		/// <summary>
		/// Artwork bytes. WriteMetaTags embeds them and UploadArtwork prefers them over the media's
		/// own artwork. The build methods generate a persistent id only when these bytes are
		/// present.
		/// </summary>
		protected byte[] _imageData;
		protected bool isIOS4;
		/// <summary>
		/// Major version from the target info. The code compares it against 8 (poster resizing), 9
		/// (isIOS4) and 10 (itinerary entry and play-count form).
		/// </summary>
		private int iOSVersion;

		/// <summary>
		/// Full form: passes the routine, UI info, both completion handlers and the category to the
		/// base task.
		/// </summary>
		public MediaCopyTask(object socket, APF targetInfo, USK routine, UJL UIInfo,
		     ZALRELIN.Device.SyncCompletedHandler completed, object param,
		     ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, JHK category)
		     : base(socket, targetInfo, routine, UIInfo, completed, param, itemCompleted, category)
		{
			this.iOSVersion = targetInfo.IGB.PS.VC.I.I.Major;
			this.isIOS4 = (this.iOSVersion >= 9);
		}

		/// <summary>
		/// Short form with no routine, UI info or completion handler, and category NONE; only the
		/// per-item handler is kept.
		/// </summary>
		public MediaCopyTask(object socket, APF targetInfo, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, 
			object param) : base(socket, targetInfo, null, null, null, param, itemCompleted, JHK.NONE)
		{
			this.iOSVersion = targetInfo.IGB.PS.VC.I.I.Major;
			this.isIOS4 = (this.iOSVersion >= 9);
		}

		/// <summary>
		/// Fills an empty base.VF from the media's LB, then uploads artwork unless base.RB is set,
		/// then runs the base step. The non-short-circuit &amp; means the base step still runs
		/// after an artwork failure, and the result is true only if both steps return true.
		/// </summary>
		protected override		bool		I(object connection)
		{
			bool						result = true;
				
			if(null != this.agr)
			{
				if(string.IsNullOrEmpty(base.VF))
				{
					if(!string.IsNullOrEmpty(this.LocalMedia.LB))
					{
						base.VF = this.LocalMedia.LB;
					}
				}

				OYE		device = this.agr.I;
				if(!base.RB)
					result = this.UploadArtwork(device);

				// A path can be set even when the upload failed, because UploadArtwork assigns
				// _imagePath before it writes.
				if(!result && !string.IsNullOrEmpty(this._imagePath))
				{
					device.DB(this._imagePath);
				}
			}			
			return result & base.I(connection);
		}

		/// <summary>
		/// Opens the local file read-write with random access and rewrites title, performer, album,
		/// genre, year and track from LocalMedia, then saves in place. Any exception is logged and
		/// gives false.
		/// </summary>
		private bool WriteMetaTags()
		{
			MetaTag tag;
			try
			{
				using (Stream stream = this.LocalMedia.EB(ZIL.ReadWrite, FileOptions.RandomAccess))
				{
					using (AbstractMetaFile metaFile = StreamMetaFile.Create(this.LocalMedia.LB, stream))
					{
						tag = metaFile.Tag;
						tag.Title = this.LocalMedia.Title;
						string[] performers = XZF.I(1);
						performers[0] = this.LocalMedia.SM;
						tag.Performers = performers;
						tag.Album = this.LocalMedia.TM;
						string[] genres = XZF.I(1);
						genres[0] = this.LocalMedia.UM;
						tag.Genres = genres;
						// These casts are unchecked, so a negative year or track wraps to a large
						// uint; for example, -1 becomes 4294967295.
						tag.Year = (uint)this.LocalMedia.WM;
						tag.Track = (uint)this.LocalMedia.YCB;
						// Embeds the artwork only when _imageData exists and FAG.I reports a
						// positive value for it. Otherwise the file's existing pictures are left
						// as they are.
						if (null != this._imageData)
						{
							if ((int)FAG.I(this._imageData) > 0)
							{
								Picture[] pictures = LGG.I(1);
								pictures[0] = new Picture(new ByteVector(this._imageData));
								tag.Pictures = pictures;
							}
						}
						metaFile.Save();
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				VPK.Z(VZF.I(36857), ex);
			}
			return false;
		}

		#region 视频海报生成

		/// <summary>
		/// 根据指定大小生成新的图片
		/// </summary>
		/// <param name="imgContext">image file data</param>
		/// <param name="size">图片大小</param>
		/// <returns></returns>
		private byte[] ResizeImage(byte[] imgContext, Size size)
		{
			// Decodes the bytes, scales them to the requested size with bicubic interpolation
			// through FOK.I, and re-encodes the result as PNG. Returns null when decoding or
			// scaling throws or when FOK.I yields null, so callers keep the original bytes.
			try
			{
				Bitmap temBmp;
				using (MemoryStream sImg = new MemoryStream(imgContext))
				{
					using (System.Drawing.Image img = System.Drawing.Image.FromStream(sImg))
					{
						temBmp = FOK.I(img, size, GOK.Bicubic, true);
					}
				}
				// The source image is already disposed at this point, so the bitmap from FOK.I
				// must not depend on it.
				if (null != temBmp)
				{
					using (temBmp)
					{
						using (MemoryStream mStream = new MemoryStream())
						{
							temBmp.Save(mStream, System.Drawing.Imaging.ImageFormat.Png);
							return mStream.ToArray();
						}
					}
				}
			}
			catch (Exception ex)
			{
				VPK.Z(VZF.I(36916), ex);
			}
			return null;
		}
		#endregion

		/// <summary>
		/// Takes _imageData or, when that is null, bytes from the media's NHB via XRK.I. With no
		/// bytes nothing is written and the method returns true. Otherwise it creates the artwork
		/// directory if missing and writes the file named from the directory and MC. Write errors
		/// are logged, not rethrown.
		/// </summary>
		private		bool	UploadArtwork(OYE device)
		{
			bool				Ret = true;
			byte[]				buffer = this._imageData;
			if(null == buffer)
			{
				if(null != (object)this.LocalMedia.NHB)
				{
					buffer = XRK.I(this.LocalMedia.NHB);
				}
			}
			
			if(null != buffer)
			{
				if(!device.GB(VZF.I(36983)))
				{
					device.HB(VZF.I(36983));
				}
				
				try
				{
					this._imagePath = ZAG.I(VZF.I(36983), this.MC);

					//将视频海报转换为iPod支持格式
					if (this.iOSVersion >= 8)
					{
						byte[] imBytes;
						switch (this.LocalMedia.RM)
						{
							case MediaCategoryType.VIDEO:
								imBytes = this.ResizeImage(buffer, new Size(200, 300));
								if (null != imBytes)
								{
									buffer = imBytes;
								}
								break;
							case MediaCategoryType.TVSHOW:
								imBytes = this.ResizeImage(buffer, new Size(200, 200));
								if (null != imBytes)
								{
									buffer = imBytes;
								}
								break;
							default:
								break;
						}
					}
					
					using (Stream sream = device.EB(this._imagePath))
					{
						sream.Write(buffer, 0, (int)FAG.I(buffer));
					}
					Ret = true;
				}
				catch(Exception ex)
				{
					VPK.Z(VZF.I(37028), ex);
				}
			}

			return Ret;
		}

		/// <summary>
		/// 上传到设备数据库之后刷新媒体相关信息
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		public bool		CopyToDevice(OYE device)
		{
			string		path2Write = this.LocalMedia.LB;
			string		path2Item = this.ApplyItemPath(device, (MXH)this.LocalMedia);
			bool		Ret = device.DB(path2Write, path2Item);
			if(Ret)
			{
				long currentTicks = IVF.api();
				((RXF)this).VF = currentTicks;
				this.LocalMedia.TB = currentTicks;
				this.LocalMedia.MT = currentTicks;
				base.VF = path2Item;
				// LocalMedia here is resolved from the new base.VF, because the getter reads
				// base.VF each time.
				this.LocalMedia.LB = path2Item;
			}
			return Ret;
		}

		/// <summary>
		/// 生成ipod显示地址.
		/// </summary>
		/// <param name="device"></param>
		/// <param name="targetInfo"></param>
		/// <returns></returns>
		protected	string	ApplyItemPath(OYE device, MXH targetInfo)
		{
			DateTime	emptyDate = default(DateTime);
			string		itemPath, midPath;
			string		extension = RPK.DB(((JXH)targetInfo).KB);
			MediaCategoryType RM = ((LXH)targetInfo).RM;
			
			if(RM == MediaCategoryType.RECORDER)
			{
				midPath = VZF.I(35619);
				// Starts from RB, switches to SB when JGG.I(RB, SB) holds, and falls back to the
				// current time when HBG.I matches the result against the date KGG.I set.
				DateTime dt = ((HXH)targetInfo).RB;
				if(JGG.I(dt, ((HXH)targetInfo).SB))
					dt = ((HXH)targetInfo).SB;
				DateTime recordTime = dt;
				KGG.I(ref emptyDate);
				if(HBG.I(recordTime, emptyDate))
					dt = DateTime.Now;
				itemPath = RPK.AB(midPath, ZAG.I(dt.ToString(VZF.I(37071), CultureInfo.InvariantCulture), extension));
			}
			else
			{
				do
				{
					if (((LXH)targetInfo).RM == MediaCategoryType.RINGTONE)
					{
						midPath = VZF.I(37102);
					}
					else
					{
						// Recomputed on each retry, so a retried item can land in a different
						// directory as well as under a different name.
						midPath = ZAG.I(VZF.I(37153), IVF.Z());
					}

					string item = IVF.I();
					itemPath = RPK.AB(midPath, ZAG.I(item, extension));

				} while (device.FB(itemPath));
			}

			if(!device.GB(midPath))
			{
				device.HB(midPath);
			}

			return itemPath;
		}

		/// <summary>
		/// The build methods call this only for items with artwork that are not ringtones or
		/// recordings and whose NHB has no non-zero digits.
		/// </summary>
		protected long NewPersistentId()
		{
			return this.LocalMedia.aog();
		}

		/// <summary>
		/// Ensures album and artist for every category except RINGTONE; a recorder already passes
		/// the first test. Album runs before artist and both run before the build, because they
		/// write NHB, TM, OHB and SM, which the build reads. Only TRACK and PODCAST kinds produce a
		/// dictionary.
		/// </summary>
		public void GenerateInfo()
		{
			APF localMedia = this.LocalMedia;

			if(localMedia.RM != MediaCategoryType.RINGTONE || localMedia.RM == MediaCategoryType.RECORDER)
			{
				this._dicAlbum = this.EnsureAlbum(localMedia);
				this._dicArtist = this.EnsureArtist(localMedia);
			}
			switch(localMedia.FAB)
			{
				case IWH.TRACK:
					this._dicMedia = this.BuildMediaInfo(localMedia);
					break;
				case IWH.PODCAST:
					this._dicPodcast = this.BuildPodcastInfo(localMedia);
					break;
			}
		}
		
		/// <summary>
		/// Builds the track record: a top-level dictionary holding format, media, stats and info
		/// dictionaries, plus a type string and TB. It also backfills empty fields on localMedia in
		/// place, so calling it changes the media object as well as reading it.
		/// </summary>
		internal TQK BuildMediaInfo(APF localMedia)
		{
			TQK result = new TQK();

			TQK dicFormat = new TQK();
			TQK dicMedia = new TQK();
			TQK dicStats = new TQK();
			TQK info = new TQK();
			
			result.Add(VZF.I(37196), dicFormat);
			result.Add(VZF.I(37223), dicMedia);
			result.Add(VZF.I(37232), dicStats);
			result.Add(VZF.I(37253), info);
			
			result.I(VZF.I(36393), VZF.I(37270));
			result.Add(VZF.I(36412), localMedia.TB);

			if(this.iOSVersion >= 10)
			{
				// Passes when RM has no flag outside the listed categories, including an RM of
				// zero. On major version 10 and up, these items get an extra dictionary with one
				// entry set to 1.
				if((localMedia.RM & (MediaCategoryType.VIDEO | MediaCategoryType.PODCAST | MediaCategoryType.ITUNESU
					| MediaCategoryType.EBOOK | MediaCategoryType.TVSHOW | MediaCategoryType.MUSICVIDEO)) == localMedia.RM)
				{
					TQK dicItinerary = new TQK();
					result.Add(VZF.I(37295), dicItinerary);
					dicItinerary.Add(VZF.I(37316), 1);
				}
			}

			int hasVidConvertor;
			int itunesMediaType = localMedia.OHB;
			// OHB picks the code: the listed MP3 values give 301 and the AAC values 502. Any other
			// value decides by category, 502 for video, e-book, music video and recorder and 301
			// otherwise.
			switch(itunesMediaType)
			{
				case 3362893://MP3
				case 540233805:
				case 859918413:
				case 1093881933:
				{
					hasVidConvertor = 301;
					break;
				}
				case 4407617://AAC
				case 541278529:
				{
					hasVidConvertor = 502;
					break;
				}
				default:
				{
					if(localMedia.RM == MediaCategoryType.VIDEO
						|| localMedia.RM == MediaCategoryType.EBOOK
						|| localMedia.RM == MediaCategoryType.MUSICVIDEO
						|| localMedia.RM == MediaCategoryType.RECORDER)
					{
						hasVidConvertor = 502;
					}
					else
					{
						hasVidConvertor = 301;
					}
					break;
				}
			}
			
			dicFormat.Add(VZF.I(37351), hasVidConvertor);
			dicFormat.Add(VZF.I(37376), localMedia.XCB/1000);
			dicFormat.Add(VZF.I(37393), localMedia.VCB);
			
			if(localMedia.RM != MediaCategoryType.MUSICVIDEO)
			{
				if(localMedia.RM != MediaCategoryType.EBOOK)
				{
					// Sets this flag when PB has the 2 bit, except for music videos and e-books.
					// The VIDEO case below sets the same key without checking PB.
					if(((int)localMedia.PB & 2) == 2)
					{
						dicMedia[VZF.I(37416)] = true;
					}
				}
			}
			
			if(!string.IsNullOrEmpty(localMedia.XHB))
			{
				dicMedia[VZF.I(37433)] = localMedia.XHB;
			}

			TQK dicSource;
			switch(localMedia.RM)
			{
				case MediaCategoryType.MUSIC:
				{
					dicMedia[VZF.I(37450)] = true;
					break;
				}
				case MediaCategoryType.AUDIOBOOK:
				{
					dicMedia.Add(VZF.I(37465), true);
					if(!string.IsNullOrEmpty(localMedia.XHB))
					{
						dicMedia[VZF.I(37433)] = localMedia.XHB;
					}
					break;
				}
				case MediaCategoryType.VIDEO:
				{
					dicMedia[VZF.I(37416)] = true;
					dicMedia.Add(VZF.I(37492), true);
					dicMedia.Add(VZF.I(37527), true);
					break;
				}
				case MediaCategoryType.PODCAST:
				{
					dicMedia.Add(VZF.I(37568), true);

					// Podcasts always get a source date: PCB when JCG.I accepts it against
					// DateTime.MinValue, otherwise the current time. Both podcasts and iTunes U
					// items fall back from an empty XHB to the album name.
					dicSource = new TQK();
					result.Add(VZF.I(37589), dicSource);
					if(JCG.I(localMedia.PCB, DateTime.MinValue))
						dicSource.Add(VZF.I(37614), YNK.HB(localMedia.PCB));
					else
						dicSource.Add(VZF.I(37614), YNK.HB(DateTime.Now));

					if(string.IsNullOrEmpty(localMedia.XHB))
						localMedia.XHB = localMedia.TM;
						
					dicSource.I(VZF.I(37433), localMedia.XHB);
					break;
				}
				case MediaCategoryType.ITUNESU:
				{
					dicMedia.Add(VZF.I(37641), true);

					dicSource = new TQK();
					result.Add(VZF.I(37589), dicSource);
					// Unlike podcasts, iTunes U items get no source date when PCB does not pass
					// the check.
					if(JCG.I(localMedia.PCB, DateTime.MinValue))
						dicSource.Add(VZF.I(37614), YNK.HB(localMedia.PCB));

					if(string.IsNullOrEmpty(localMedia.XHB))
						localMedia.XHB = localMedia.TM;
						
					dicSource.I(VZF.I(37433), localMedia.XHB);
					break;
				}
				case MediaCategoryType.TVSHOW:
				{
					dicMedia.Add(VZF.I(37664), true);
					dicMedia.Add(VZF.I(37527), true);
					dicMedia.Add(VZF.I(37492), true);
					// The backfilled title is written to the media dictionary further down.
					if(string.IsNullOrEmpty(localMedia.BDB))
						localMedia.BDB = localMedia.Title;
					dicMedia.Add(VZF.I(37685), localMedia.OCB);
					break;
				}
				case MediaCategoryType.EBOOK:
				{
					dicMedia.Add(VZF.I(37712), true);
					break;
				}
				case MediaCategoryType.MUSICVIDEO:
				{
					dicMedia.Add(VZF.I(37741), true);
					dicMedia.Add(VZF.I(37492), true);
					dicMedia.Add(VZF.I(37527), true);
					break;
				}
				case MediaCategoryType.RINGTONE:
				{
					dicMedia.Add(VZF.I(37768), true);

					TQK localInfo_special = new TQK();
					result.Add(VZF.I(37791), localInfo_special);
					long mediaId = localMedia.TB;
					// The ringtone's TB is written as a string using the format from VZF.I(30705)
					// and the invariant culture.
					localInfo_special.I(VZF.I(37818), mediaId.ToString(VZF.I(30705), CultureInfo.InvariantCulture));
					break;
				}
				case MediaCategoryType.RECORDER:
				{
					dicMedia.Add(VZF.I(37827), true);
					break;
				}
			}
			
			// The order of these backfills matters. VHB copies BDB after BDB may itself have been
			// filled from Title, so an item with neither gets Title in both.
			if(localMedia.RM == MediaCategoryType.ITUNESU
				|| localMedia.RM == MediaCategoryType.PODCAST)
			{
				if(string.IsNullOrEmpty(localMedia.BDB))
					localMedia.BDB = localMedia.Title;
				
				if(string.IsNullOrEmpty(localMedia.SHB))
					localMedia.SHB = localMedia.TM;				
				if(string.IsNullOrEmpty(localMedia.THB))
					localMedia.THB = localMedia.SM;				
					
				if(string.IsNullOrEmpty(localMedia.VHB))
					localMedia.VHB = localMedia.BDB;				
				if(string.IsNullOrEmpty(localMedia.UHB))
					localMedia.UHB = localMedia.CDB;
				
				if(string.IsNullOrEmpty(localMedia.RHB))
					localMedia.RHB = localMedia.RHB;
			}

			string album = localMedia.TM;
			dicMedia.I(VZF.I(36756), album);
			
			string title = localMedia.BDB;
			dicMedia.I(VZF.I(37854), title);

			if(localMedia.NHB != 0L)
			{
				dicMedia.Add(VZF.I(37879), localMedia.NHB);
			}
			
			string artist = localMedia.SM;
			dicMedia.I(VZF.I(36767), artist);
			
			if(localMedia.OHB != 0L)
			{
				dicMedia.Add(VZF.I(37898), localMedia.OHB);
			}

			if(localMedia.RM != MediaCategoryType.RINGTONE)
			{
				if(localMedia.RM != MediaCategoryType.RECORDER
					&& this._imageData != null)
				{
					// NHB counts as an id only if something is left after stripping leading zeros.
					// "000" trims to empty and gets a new id, while "0012" is kept.
					bool hasId = false;
					if(null != localMedia.NHB)
					{
						char[] trimChars = VAG.I(1);
						trimChars[0] = '0';
						hasId = !string.IsNullOrEmpty(localMedia.NHB.TrimStart(trimChars));
					}
					if(!hasId)
					{
						localMedia.NHB = this.NewPersistentId().ToString();
					}
				}
			}
			
			long persistentId = 0L;
			// If NHB does not parse as a long, TryParse leaves persistentId at 0 and that 0 is
			// stored.
			long.TryParse(localMedia.NHB, out persistentId);
			dicMedia.Add(VZF.I(37919), persistentId);
			
			if(!string.IsNullOrEmpty(localMedia.QHB))
			{
				dicMedia.I(VZF.I(37952), localMedia.QHB);
			}

			dicMedia.I(VZF.I(37971), localMedia.PHB);
			dicMedia.I(VZF.I(37986), localMedia.CDB);

			dicMedia.Add(VZF.I(36554), localMedia.RB);
			
			if(localMedia.FAB != IWH.TRACK)
			{
				dicMedia.Add(VZF.I(36579), localMedia.SB);
			}

			if(JCG.I(localMedia.PCB, DateTime.MinValue))
			{
				dicMedia.Add(VZF.I(37614), localMedia.PCB);
			}

			if(JCG.I(localMedia.ADB, DateTime.MinValue))
			{
				dicMedia.Add(VZF.I(38003), localMedia.ADB);
			}

			dicMedia.I(VZF.I(38032), localMedia.CT);
			dicMedia.Add(VZF.I(38055), localMedia.FDB);
			dicMedia.Add(VZF.I(38076), localMedia.EDB);
			
			dicMedia.I(VZF.I(36780), localMedia.UM);
			dicMedia.I(VZF.I(38099), localMedia.WHB);

			if(!string.IsNullOrEmpty(localMedia.Title))
			{
				dicMedia.I(VZF.I(38116), localMedia.Title);
			}
			
			dicMedia.I(VZF.I(38127), localMedia.RHB);
			dicMedia.I(VZF.I(38146), localMedia.SHB);
			dicMedia.I(VZF.I(38167), localMedia.THB);
			dicMedia.I(VZF.I(38190), localMedia.VHB);
			dicMedia.I(VZF.I(38225), localMedia.UHB);
			
			// The int cast runs before the multiplication, so a PM of 3.7 would give 3000.
			dicMedia.Add(VZF.I(38252), (int)localMedia.PM*1000);
			dicMedia.Add(VZF.I(38279), localMedia.ZCB);
			dicMedia.Add(VZF.I(38302), localMedia.YCB);
			dicMedia.Add(VZF.I(38327), localMedia.WM);
			
			// This dictionary exists only when at least one of PCB or ADB passes JCG.I, and it
			// holds only the dates that pass.
			if(JCG.I(localMedia.PCB, DateTime.MinValue)
				|| JCG.I(localMedia.ADB, DateTime.MinValue))
			{
				TQK availabilitySyncSetting = new TQK();
				result.Add(VZF.I(38336), availabilitySyncSetting);
				if(JCG.I(localMedia.PCB, DateTime.MinValue))
					availabilitySyncSetting.Add(VZF.I(37614), YNK.HB(localMedia.PCB));
					
				if(JCG.I(localMedia.ADB, DateTime.MinValue))
					availabilitySyncSetting.Add(VZF.I(38003), YNK.HB(localMedia.ADB));
			}
			
			// The same key holds different types by version: UCB + 1 on major 10 and up, or a bool
			// for UCB > 0 below that. For example, UCB 0 gives 1 in the first case and false in
			// the second.
			if(this.iOSVersion >= 10)
			{
				dicStats.Add(VZF.I(38357), localMedia.UCB + 1);
			}
			else
			{
				dicStats.Add(VZF.I(38357), localMedia.UCB > 0);
			}
			
			dicStats.Add(VZF.I(38388), localMedia.MDB);
			dicStats.Add(VZF.I(38423), localMedia.UCB);
			dicStats.Add(VZF.I(38454), localMedia.IDB);
			dicStats.Add(VZF.I(38489), localMedia.HDB);
			dicStats.Add(VZF.I(38520), localMedia.SCB);
			
			info.I(VZF.I(38543), this.GetCategoryName(localMedia.RM));
			
			return result;
		}

		/// <summary>
		/// Applies the same in-place backfills as BuildMediaInfo. It then copies selected entries
		/// from a source dictionary under new keys, skipping any that are absent. Finally it adds
		/// the persistent id, the current local time, a type string and MT.
		/// </summary>
		private TQK BuildPodcastInfo(APF localMedia)
		{
			TQK result = new TQK();
			TQK dicMedia = new TQK();
			result.Add(VZF.I(37223), dicMedia);

			if(string.IsNullOrEmpty(localMedia.BDB))
				localMedia.BDB = localMedia.Title;
			
			if(string.IsNullOrEmpty(localMedia.SHB))
				localMedia.SHB = localMedia.TM;	
						
			if(string.IsNullOrEmpty(localMedia.THB))
				localMedia.THB = localMedia.SM;
				
			if(string.IsNullOrEmpty(localMedia.VHB))
				localMedia.VHB = localMedia.BDB;
				
			if(string.IsNullOrEmpty(localMedia.UHB))
				localMedia.UHB = localMedia.CDB;
			
			if(string.IsNullOrEmpty(localMedia.RHB))
				localMedia.RHB = localMedia.RHB;

			TQK source = localMedia.NHB;
			this.CopyValue(dicMedia, VZF.I(38116), source, VZF.I(38552));
			this.CopyValue(dicMedia, VZF.I(37879), source, VZF.I(38563));
			this.CopyValue(dicMedia, VZF.I(37898), source, VZF.I(38578));
			this.CopyValue(dicMedia, VZF.I(37854), source, VZF.I(36370));
			this.CopyValue(dicMedia, VZF.I(36756), source, VZF.I(24384));
			this.CopyValue(dicMedia, VZF.I(36780), source, VZF.I(24408));
			this.CopyValue(dicMedia, VZF.I(36767), source, VZF.I(24395));
			this.CopyValue(dicMedia, VZF.I(38279), source, VZF.I(38595));
			this.CopyValue(dicMedia, VZF.I(38302), source, VZF.I(38616));
			this.CopyValue(dicMedia, VZF.I(38327), source, VZF.I(38639));
			this.CopyValue(dicMedia, VZF.I(38127), source, VZF.I(38648));
			this.CopyValue(dicMedia, VZF.I(38146), source, VZF.I(38667));
			this.CopyValue(dicMedia, VZF.I(38167), source, VZF.I(38686));
			this.CopyValue(dicMedia, VZF.I(38190), source, VZF.I(38707));
			this.CopyValue(dicMedia, VZF.I(38225), source, VZF.I(38738));

			if(localMedia.RM != MediaCategoryType.RINGTONE)
			{
				if(localMedia.RM != MediaCategoryType.RECORDER)
				{
					bool needId = true;
					// The NHB is kept when there is no artwork or it holds a non-zero id; with
					// artwork, a null or all-zero NHB gets a new id.
					if(null == this._imageData || null != (object)localMedia.NHB)
					{
						if(null == this._imageData)
						{
							needId = false;
						}
						else if(null != localMedia.NHB)
						{
							char[] trimChars = VAG.I(1);
							trimChars[0] = '0';
							if(!string.IsNullOrEmpty(localMedia.NHB.TrimStart(trimChars)))
							{
								needId = false;
							}
						}
					}
					if(needId)
					{
						localMedia.NHB = this.NewPersistentId().ToString();
					}
				}
			}

			long persistentId = 0L;
			long.TryParse(localMedia.NHB, out persistentId);
			// NHB may have just been replaced by a new id above; an unparsable value is stored as
			// 0.
			dicMedia.Add(VZF.I(37919), persistentId);
			dicMedia.Add(VZF.I(36579), DateTime.Now);
			result.I(VZF.I(36393), VZF.I(38763));
			result.Add(VZF.I(36412), localMedia.MT);
			return result;
		}

		/// <summary>
		/// Adds an entry only when AB, called with WZF.I as its second argument, returns a non-null
		/// value. A missing source key leaves the target without that key rather than holding a
		/// null.
		/// </summary>
		private void CopyValue(TQK target, string targetKey, TQK source, string sourceKey)
		{
			object obj = source.AB(sourceKey, WZF.I);
			if(null != obj)
			{
				target.Add(targetKey, obj);
			}
		}
		
		/// <summary>
		/// With an empty artist name, only TV shows fall back to Title; every other category skips
		/// the lookup and returns KDG.I. A name found in the library's artist table yields no new
		/// dictionary. A missing name creates an entry with an IVF.api() id and a category-based
		/// kind, adds it, builds its dictionary and then calls AU.
		/// </summary>
		private TQK EnsureArtist(APF localMedia)
		{
			TQK result = KDG.I;
			string id_artist = localMedia.SM;
			if(string.IsNullOrEmpty(id_artist))
			{
				if(localMedia.RM == MediaCategoryType.MUSIC)
				{
					id_artist = String.Empty;
				}
				else if(localMedia.RM == MediaCategoryType.EBOOK)
				{
					id_artist = String.Empty;
				}
				else if(localMedia.RM == MediaCategoryType.AUDIOBOOK)
				{
					id_artist = String.Empty;
				}
				else if(localMedia.RM == MediaCategoryType.TVSHOW)
				{
					id_artist = localMedia.Title;
				}
				else if(localMedia.RM == MediaCategoryType.PODCAST)
				{
					id_artist = String.Empty;
				}
				else if(localMedia.RM == MediaCategoryType.ITUNESU)
				{
					id_artist = String.Empty;
				}
				else
				{
					id_artist = String.Empty;
				}
			}

			if(!string.IsNullOrEmpty(id_artist))
			{
				TVF artistItem = GGG.I;
				RXH library = HGG.I(this.DeviceInfo);
				if(null != library)
				{
					RVF artistTable = IGG.I(library.TK);
					artistItem = artistTable.OD(id_artist);
					if(null == artistItem)
					{
						AQF dbType = AQF.I;
						switch(localMedia.RM)
						{
							case MediaCategoryType.ITUNESU:
							{
								dbType = AQF.CB;
								break;
							}
							case MediaCategoryType.TVSHOW:
							{
								dbType = AQF.AB;
								break;
							}
							case MediaCategoryType.PODCAST:
							{
								dbType = AQF.Z;
								break;
							}
						}

						artistItem = new TVF(IVF.api(), id_artist, UVF.Z, dbType, string.Empty);
						artistTable.Add(artistItem);
						result = this.BuildArtistInfo(artistItem);
						artistItem.AU();
					}
				}
				
				// With no library, artistItem keeps GGG.I. Whenever it is non-null, its TB and
				// Title overwrite OHB and SM.
				if(null != artistItem)
				{
					localMedia.OHB = artistItem.TB;
					localMedia.SM = artistItem.Title;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Mirrors EnsureArtist for albums: an empty album falls back to Title for iTunes U,
		/// podcasts, audiobooks and TV shows. A created album is stored with XHB, its TB and Title
		/// are written back into NHB and TM, and the new album's dictionary is returned.
		/// </summary>
		private TQK EnsureAlbum(APF localMedia)
		{
			TQK result = KDG.I;
			string id_album = localMedia.TM;
			if(string.IsNullOrEmpty(id_album))
			{
				if(localMedia.RM == MediaCategoryType.MUSIC)
				{
					id_album = String.Empty;
				}
				else if(localMedia.RM == MediaCategoryType.EBOOK)
				{
					id_album = String.Empty;
				}
				else if(localMedia.RM == MediaCategoryType.ITUNESU)
				{
					id_album = localMedia.Title;
				}
				else if(localMedia.RM == MediaCategoryType.PODCAST)
				{
					id_album = localMedia.Title;
				}
				else if(localMedia.RM == MediaCategoryType.AUDIOBOOK)
				{
					id_album = localMedia.Title;
				}
				else if(localMedia.RM == MediaCategoryType.TVSHOW)
				{
					id_album = localMedia.Title;
				}
				else
				{
					id_album = String.Empty;
				}
			}

			if(!string.IsNullOrEmpty(id_album))
			{
				TVF albumItem = GGG.I;
				RXH library = HGG.I(this.DeviceInfo);
				if(null != library)
				{
					RVF albumTable = IGG.I(library.UK);
					albumItem = albumTable.OD(id_album);
					if(null == albumItem)
					{
						//自动生成专辑
						AQF dbType = AQF.I;
						switch(localMedia.RM)
						{
							case MediaCategoryType.ITUNESU:
							{
								dbType = AQF.CB;
								// TM is still the media's own value here, possibly empty, because
								// it is replaced with the album title only after the album is
								// found or created.
								localMedia.XHB = localMedia.TM;
								break;
							}
							case MediaCategoryType.TVSHOW:
							{
								dbType = AQF.AB;
								break;
							}
							case MediaCategoryType.PODCAST:
							{
								dbType = AQF.Z;
								localMedia.XHB = localMedia.TM;
								break;
							}
						}
						
						albumItem = new TVF(IVF.api(), id_album, UVF.I, dbType, localMedia.XHB);
						albumTable.Add(albumItem);
						result = this.BuildAlbumInfo(albumItem);
						albumItem.AU();
					}
				}

				if(null != albumItem)
				{
					localMedia.NHB = albumItem.TB;
					localMedia.TM = albumItem.Title;
					// Reached only if no album was created and KDG.I is null. An existing podcast
					// album with an empty NHB then gets its title as NHB, set between XZ and YZ,
					// and its dictionary is rebuilt.
					if(null == result)
					{
						if(localMedia.RM == MediaCategoryType.PODCAST)
						{
							if(string.IsNullOrEmpty(albumItem.NHB))
							{
								albumItem.XZ();
								albumItem.NHB = albumItem.Title;
								albumItem.YZ();
								result = this.BuildAlbumInfo(albumItem);
								albumItem.AU();
							}
						}
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// The type string depends on FAB, and kinds other than TRACK, PODCAST and BOOK get no type
		/// entry. The nested album dictionary holds NHB, the VI value as an int and the title.
		/// </summary>
		private TQK BuildAlbumInfo(TVF album)
		{
			TQK result = new TQK();
			TQK dicAlbum = new TQK();
			result.Add(VZF.I(36756), dicAlbum);
			switch(album.FAB)
			{
				case IWH.TRACK:
				{
					result.I(VZF.I(36393), VZF.I(38788));
					break;
				}
				case IWH.PODCAST:
				{
					result.I(VZF.I(36393), VZF.I(38813));
					break;
				}
				case IWH.BOOK:
				{
					result.I(VZF.I(36393), VZF.I(38838));
					break;
				}
			}
			
			result.Add(VZF.I(36412), album.TB);
			dicAlbum.I(VZF.I(37433), album.NHB);
			dicAlbum.Add(VZF.I(38543), (int)album.VI);
			dicAlbum.I(VZF.I(36606), album.Title);
			return result;
		}

		/// <summary>
		/// Same layout as BuildAlbumInfo but under the artist key, and without the NHB entry.
		/// </summary>
		private TQK BuildArtistInfo(TVF artist)
		{
			TQK result = new TQK();
			TQK dicArtist = new TQK();
			result.Add(VZF.I(36767), dicArtist);
			switch(artist.FAB)
			{
				case IWH.TRACK:
				{
					result.I(VZF.I(36393), VZF.I(38863));
					break;
				}
				case IWH.PODCAST:
				{
					result.I(VZF.I(36393), VZF.I(38890));
					break;
				}
				case IWH.BOOK:
				{
					result.I(VZF.I(36393), VZF.I(38917));
					break;
				}
			}
			
			result.Add(VZF.I(36412), artist.TB);
			dicArtist.Add(VZF.I(38543), (int)artist.VI);
			dicArtist.I(VZF.I(36606), artist.Title);
			return result;
		}

		private string GetCategoryName(MediaCategoryType category)
		{
			// VIDEO and MUSICVIDEO share a name, and any category not listed gets the default.
			switch(category)
			{
				case MediaCategoryType.MUSIC:
					return VZF.I(34460);
				case MediaCategoryType.RINGTONE:
					return VZF.I(34538);
				case MediaCategoryType.RECORDER:
					return VZF.I(39034);
				case MediaCategoryType.PODCAST:
					return VZF.I(33659);
				case MediaCategoryType.EBOOK:
					return VZF.I(38996);
				case MediaCategoryType.TVSHOW:
					return VZF.I(39019);
				case MediaCategoryType.AUDIOBOOK:
					return VZF.I(38944);
				case MediaCategoryType.ITUNESU:
					return VZF.I(35332);
				case MediaCategoryType.VIDEO:
				case MediaCategoryType.MUSICVIDEO:
					return VZF.I(38965);
				default:
					return VZF.I(39063);
			}
		}
		
		/// <summary>
		/// Not cached: each read resolves base.VF through DEG.I.
		/// </summary>
		public APF			LocalMedia {	get { return DEG.I(base.VF); }	}
		public SRF			DeviceInfo
		{
			// EnsureAlbum and EnsureArtist use this to locate the device library.
			get	{ return this.LocalMedia.IGB;	}
		}
		/// <summary>
		/// 返回指定媒体的ID.
		/// </summary>
		public override		string		MC
		{
			// Returns MT as text whenever BT is non-null and the base id otherwise. UploadArtwork
			// names the artwork file from this value, so it depends on MT at the time it runs.
			get
			{
				APF localInfo = this.LocalMedia;

				if(null != localInfo.BT)
				{
					return localInfo.MT.ToString();
				}
				return base.MC;
			}
		}
		public		bool		CompleteSync
		{
			get { return this._completeSync; }
		}
		public		string		ImagePath
		{
			get { return this._imagePath; }
		}
		public		TQK			MediaInfo
		{
			get { return this._dicMedia; }
		}
		public		TQK			ArtistInfo
		{
			get { return this._dicArtist; }
		}
		public		TQK			AlbumInfo
		{
			get { return this._dicAlbum; }
		}
		public		TQK			PodcastInfo
		{
			get { return this._dicPodcast; }
		}
	}
}

/*
 * Wraps one MediaData record in an object that belongs to an album, exposes the record's fields
 * through interface-named properties, and turns the record's Flags and BU into device tasks. A new
 * item is built from a file name and gets its Id and Key from the album's device. An existing item
 * wraps stored data and can later swap it in place with Reload. LB and WB queue tasks on the album
 * device's queue, YB uses a separate queue, and EC copies files out. Completion handlers then
 * clear the Flags bits that CreateSyncTask and WB set.
 */
using System;
using ZALRELIN.Device;

namespace A
{
	internal class MediaItem : VVD<MediaItem.MediaData>, BOH, RNH, ZJK, COH, AJH, YIH, XIH, WIH, XVD, YJK, DNH, ZIH, BJH
	{
		public class MediaData : WVD
		{
			public int Id;
			public string Key;
			public string Title;
			public string OriginalTitle;
			public string FileName;
			public string OriginalFileName;
			public string Extension;
			public string Path;
			/// <summary>
			/// Stays 0 by default; RefreshFileSize asks the device only when this is negative.
			/// </summary>
			public long FileSize;
			public double AddedTime;
			public double CreationTime;
			public double ModificationTime;
			public double Latitude;
			public double Longitude;
			public double Duration;
			public System.Drawing.Size Dimensions;
			public ZALRELIN.Device.PhotoOrientation Orientation;
			public CJH Subtype = (CJH)1;
			public ZALRELIN.Device.MediaType MediaType = (ZALRELIN.Device.MediaType)4;
			public int Position = -1;
			public bool HasCompanion;
			public string Description;
			public string CompanionPath;
			public string CompanionFileName;
			public DJH Flags;
			public MediaData()
			{
				// 391 includes bit 256, so TX reads true for a record built here until Flags is
				// reassigned; the new-item MediaItem constructor replaces it with 8 before
				// Initialize runs.
				this.Flags = (DJH)391;
				this.Latitude = double.PositiveInfinity;
				this.Longitude = double.PositiveInfinity;
			}
			/// <summary>
			/// Derives the name fields from what YTK.Z returns. For "clip.mov", Title becomes
			/// "clip", FileName "clip.mov" and Extension "mov", since TrimStart removes every
			/// leading dot. If that result is null or empty, the name fields and Path keep their
			/// previous values, but Id, Key, MediaType, the times and the coordinates are still
			/// written.
			/// </summary>
			public void Initialize(int id, string key, string fileName, ZALRELIN.Device.MediaType mediaType, DateTime creationTime, DateTime modificationTime)
			{
				fileName = YTK.Z(fileName, '_');
				if (!string.IsNullOrEmpty(fileName))
				{
					this.Title = System.IO.Path.GetFileNameWithoutExtension(fileName);
					this.OriginalTitle = this.Title;
					this.FileName = System.IO.Path.GetFileName(fileName);
					this.OriginalFileName = this.FileName;
					this.Extension = System.IO.Path.GetExtension(fileName).TrimStart(new char[]
					{
						'.'
					});
					// A new record gets an empty Path, not one built from the file name.
					this.Path = string.Empty;
				}
				this.Id = id;
				this.Key = key;
				this.MediaType = mediaType;
				// AddedTime is stamped from the local clock, the other two come from the
				// arguments; all three pass through USK.HB, which the PC and BD getters undo with
				// USK.CB.
				this.AddedTime = USK.HB(System.DateTime.Now);
				this.CreationTime = USK.HB(creationTime);
				this.ModificationTime = USK.HB(modificationTime);
				// Coordinates are reset even on a record that already held some.
				this.Latitude = double.PositiveInfinity;
				this.Longitude = double.PositiveInfinity;
			}
		}
		private SKF album;
		/// <summary>
		/// Set by the PC and BD setters, and so also by TD; nothing in this class clears them.
		/// </summary>
		internal bool creationDateChanged;
		internal bool modificationDateChanged;
		/// <summary>
		/// A non-empty keyOverride takes precedence over Key in EffectiveKey, and FC tries
		/// alternatePath first; Reload resets both to CQF.I.
		/// </summary>
		internal string keyOverride;
		internal string alternatePath;
		internal bool propertiesCopied;
		/// <summary>
		/// Sets bit 8 in Flags before Initialize and draws the Id and Key from the album's device,
		/// so album must not be null here.
		/// </summary>
		public MediaItem(SKF album, string fileName, ZALRELIN.Device.MediaType mediaType, DateTime creationTime, DateTime modificationTime)
		{
			this.album = album;
			this.AQ.Flags = (DJH)8;
			int id = album.GZ.HZ();
			string key = album.GZ.abp();
			this.AQ.Initialize(id, key, fileName, mediaType, creationTime, modificationTime);
		}
		/// <summary>
		/// Wraps existing data; the size lookup happens only when data.FileSize is negative.
		/// </summary>
		public MediaItem(SKF album, MediaItem.MediaData data) : base(data)
		{
			this.album = album;
			this.RefreshFileSize();
		}
		/// <summary>
		/// Swaps in a new record for the same object and clears the key override and alternate
		/// path, so neither carries over to the new data.
		/// </summary>
		internal void Reload(MediaItem.MediaData data)
		{
			this.keyOverride = CQF.I;
			this.alternatePath = CQF.I;
			this.AQ = data;
			this.RefreshFileSize();
		}
		/// <summary>
		/// Copies title, file name, size, media type, description, both dates, dimensions and
		/// coordinates from any BOH source. The casts to WIH, XIH and AJH throw
		/// InvalidCastException if the source lacks one. Going through the PC and BD setters also
		/// sets both date-changed flags. A source that isn't BOH leaves the item untouched.
		/// </summary>
		public void TD(object source)
		{
			BOH other = source as BOH;
			if (other != null)
			{
				this.GC = ((WIH)other).GC;
				this.JC = ((XIH)other).JC;
				this.SC = ((WIH)other).SC;
				this.AD = ((WIH)other).AD;
				this.DD = ((XIH)other).DD;
				this.PC = ((WIH)other).PC;
				this.BD = ((WIH)other).BD;
				this.SK = ((AJH)other).SK;
				this.BM = other.BM;
				this.CM = other.CM;
				this.propertiesCopied = true;
			}
		}
		private void RefreshFileSize()
		{
			// If no file info comes back, the size stays negative.
			if (this.AQ.FileSize < 0L)
			{
				WEB.VEB fileInfo = this.album.GZ.GZ.PC.I.EB(this.AQ.Path);
				if (fileInfo != null)
				{
					this.AQ.FileSize = fileInfo.I;
				}
			}
		}
		/// <summary>
		/// Hands the task to the device queue even when CreateSyncTask returned its VQF.I default.
		/// </summary>
		public MMK LB(DKK callback, object state)
		{
			RLK task = this.CreateSyncTask(callback, state);
			this.album.GZ.GZ(task);
			return task;
		}
		/// <summary>
		/// Chooses by BU: 4 gives an update task (operation 1), 8 takes the add path, 16 gives an
		/// operation 3 task unless bit 8 is set, and any other value returns VQF.I.
		/// </summary>
		internal RLK CreateSyncTask(DKK callback, object state)
		{
			HWD result = VQF.I;
			YVD bU = this.BU;
			if ((int)bU != 4)
			{
				if ((int)bU != 8)
				{
					if ((int)bU == 16)
					{
						if ((this.AQ.Flags & (DJH)8) != (DJH)8)
						{
							result = this.CreateTask(callback, state, (FKK)3, WQF.I);
						}
					}
				}
				else
				{
					if ((this.AQ.Flags & (DJH)8) != (DJH)8)
					{
						// With bit 8 clear, an album of Category 2 gets a library task in place of
						// the add.
						if (this.album.Category == (QJH)2)
						{
							result = this.CreateLibraryTask(callback, state);
						}
						else
						{
							// Bit 32 stays set until OnAddCompleted clears it, so a second call
							// while the add is pending returns VQF.I instead of registering the
							// item again.
							if ((this.AQ.Flags & (DJH)32) != (DJH)32)
							{
								this.album.GZ.GZ.GZ((BOH)this, (DOH)this.album);
								this.AQ.Flags |= (DJH)32;
								result = this.CreateTask(callback, state, (FKK)2, new BKK(this.OnAddCompleted));
							}
						}
					}
					else
					{
						// With bit 8 set no task is made: YQ runs, the callback fires at once with
						// result 1 and operation 2, and VQF.I is returned.
						this.YQ();
						if (callback != null)
						{
							callback(this, new EKK(state, this, (AKK)1, 0, string.Empty, (FKK)2));
						}
					}
				}
			}
			else
			{
				result = this.CreateTask(callback, state, (FKK)1, new BKK(this.OnUpdateCompleted));
			}
			return result;
		}
		private HWD CreateTask(DKK callback, object state, FKK operation, BKK completed)
		{
			return new IMF(this.Device, this, new DLK(this.CanRun), completed, state, callback, operation);
		}
		private HWD CreateLibraryTask(DKK callback, object state)
		{
			return new KFF(this, callback, state);
		}
		/// <summary>
		/// Every task from CreateTask gets this check, which accepts unconditionally.
		/// </summary>
		private bool CanRun(RLK task, object state)
		{
			return true;
		}
		/// <summary>
		/// After an update, bits 8 and 16 are both cleared.
		/// </summary>
		private void OnUpdateCompleted(object sender, CKK e)
		{
			this.ClearPendingFlags();
		}
		private void OnAddCompleted(object sender, CKK e)
		{
			// -33 is ~32, so this clears only the add-pending bit set in CreateSyncTask.
			this.AQ.Flags &= (DJH)(-33);
		}
		/// <summary>
		/// Sets bit 16, which ClearPendingFlags later clears, and takes the size from the source
		/// before queuing. Delegate.Combine puts OnImportCompleted ahead of the caller's callback;
		/// a null callback leaves only OnImportCompleted.
		/// </summary>
		public MMK WB(ZYJ source, BKK callback, object state)
		{
			this.AQ.Flags |= (DJH)16;
			this.SC = ((YXJ)source).MB;
			BKK bKK = new BKK(this.OnImportCompleted);
			bKK = FOF.I(Delegate.Combine(bKK, callback));
			RLF rLF = new RLF(this.Device, this, source, bKK, state);
			this.album.GZ.GZ(rLF);
			return rLF;
		}
		private void OnImportCompleted(object sender, CKK e)
		{
			// YQ runs only for result 1 and only when BU is not 1.
			if (e.IB == (AKK)1 && this.BU != (YVD)1)
			{
				this.YQ();
			}
		}
		/// <summary>
		/// Queued through the device's PC.I.DB, not the album device queue that LB and WB use.
		/// </summary>
		public MMK YB(VYJ target, System.Drawing.Size size, BKK callback, object state)
		{
			OFF oFF = new OFF(this.album.GZ, this, target, size, callback, state);
			this.album.GZ.GZ.PC.I.DB(oFF);
			return oFF;
		}
		public MMK XB(ZYJ source, BKK callback, object state)
		{
			throw new System.NotSupportedException();
		}
		public MMK EC(VYJ target, BKK callback, object state)
		{
			return this.Device.GZ.MC.Z(this.NC, target, callback, state);
		}
		/// <summary>
		/// Collects the main-file copy into one GNK. When the item has a companion, a second copy
		/// of CompanionPath named by CompanionFileName joins it. Destination names come from
		/// target.XB.
		/// </summary>
		public MMK EC(QXJ target, BKK callback, object state)
		{
			GNK gNK = new GNK(callback, state);
			gNK.UF(this.Device.GZ.PC.I.EB(this.NC, target.XB(this.JC), null, DOF.I));
			if (this.SX)
			{
				gNK.UF(this.Device.GZ.PC.I.EB(this.CompanionPath, target.XB(this.CompanionFileName), null, DOF.I));
			}
			gNK.FB(false);
			return gNK;
		}
		public System.IO.Stream FC(PUK mode, System.IO.FileOptions options)
		{
			// alternatePath is used only when it is set and MC.JB accepts it; otherwise the stream
			// opens on Path.
			if (!string.IsNullOrEmpty(this.alternatePath) && this.Device.GZ.MC.JB(this.alternatePath))
			{
				return this.Device.GZ.MC.DB(this.alternatePath, mode, options);
			}
			return this.Device.GZ.MC.DB(this.NC, mode, options);
		}
		/// <summary>
		/// -25 is ~24, so bits 8 and 16 clear together: Flags 280 (8|16|256) becomes 256.
		/// </summary>
		internal void ClearPendingFlags()
		{
			this.AQ.Flags &= (DJH)(-25);
		}
		public SKF Album
		{
			get
			{
				return this.album;
			}
		}
		/// <summary>
		/// Null when there is no album; members that reach through Device or album then throw
		/// NullReferenceException.
		/// </summary>
		public PKF Device
		{
			get
			{
				if (this.album != null)
				{
					return this.album.GZ;
				}
				return null;
			}
		}
		object DNH.WC
		{
			get
			{
				return this.Album;
			}
		}
		public int Id
		{
			get
			{
				return this.AQ.Id;
			}
			internal set
			{
				this.AQ.Id = value;
			}
		}
		public string WC
		{
			get
			{
				return this.AQ.Key;
			}
		}
		public string Key
		{
			get
			{
				return this.AQ.Key;
			}
			set
			{
				this.AQ.Key = value;
			}
		}
		public string EffectiveKey
		{
			get
			{
				return (!string.IsNullOrEmpty(this.keyOverride)) ? this.keyOverride : this.AQ.Key;
			}
		}
		public string GC
		{
			get
			{
				return this.AQ.Title;
			}
			set
			{
				this.AQ.Title = value;
			}
		}
		public string OriginalTitle
		{
			get
			{
				return this.AQ.OriginalTitle;
			}
		}
		public string JC
		{
			get
			{
				return this.AQ.FileName;
			}
			set
			{
				this.AQ.FileName = value;
			}
		}
		public string OriginalFileName
		{
			get
			{
				return this.AQ.OriginalFileName;
			}
			set
			{
				this.AQ.OriginalFileName = value;
			}
		}
		public string LC
		{
			get
			{
				return this.AQ.Extension;
			}
		}
		public string NC
		{
			get
			{
				return this.AQ.Path;
			}
		}
		public long SC
		{
			get
			{
				return this.AQ.FileSize;
			}
			set
			{
				this.AQ.FileSize = value;
			}
		}
		public double AddedTime
		{
			get
			{
				return this.AQ.AddedTime;
			}
			set
			{
				this.AQ.AddedTime = value;
			}
		}
		/// <summary>
		/// Setting marks creationDateChanged, while CreationTimestamp writes the raw double without
		/// marking.
		/// </summary>
		public DateTime PC
		{
			get
			{
				return USK.CB(this.AQ.CreationTime);
			}
			set
			{
				this.AQ.CreationTime = USK.HB(value);
				this.creationDateChanged = true;
			}
		}
		/// <summary>
		/// As with PC, only this setter marks the date as changed; ModificationTimestamp does not.
		/// </summary>
		public DateTime BD
		{
			get
			{
				return USK.CB(this.AQ.ModificationTime);
			}
			set
			{
				this.AQ.ModificationTime = USK.HB(value);
				this.modificationDateChanged = true;
			}
		}
		internal double CreationTimestamp
		{
			get
			{
				return this.AQ.CreationTime;
			}
			set
			{
				this.AQ.CreationTime = value;
			}
		}
		internal double ModificationTimestamp
		{
			get
			{
				return this.AQ.ModificationTime;
			}
			set
			{
				this.AQ.ModificationTime = value;
			}
		}
		public double BM
		{
			get
			{
				return this.AQ.Longitude;
			}
			set
			{
				this.AQ.Longitude = value;
			}
		}
		public double CM
		{
			get
			{
				return this.AQ.Latitude;
			}
			set
			{
				this.AQ.Latitude = value;
			}
		}
		public int Position
		{
			get
			{
				return this.AQ.Position;
			}
		}
		public ZALRELIN.Device.PhotoOrientation AM
		{
			get
			{
				return this.AQ.Orientation;
			}
		}
		public string CS
		{
			get
			{
				return this.Album.WC;
			}
		}
		public CJH CD
		{
			get
			{
				return this.AQ.Subtype;
			}
		}
		public ZALRELIN.Device.MediaType AD
		{
			get
			{
				return this.AQ.MediaType;
			}
			set
			{
				this.AQ.MediaType = value;
			}
		}
		public string DD
		{
			get
			{
				return this.AQ.Description;
			}
			set
			{
				this.AQ.Description = value;
			}
		}
		public DJH XC
		{
			get
			{
				return this.AQ.Flags;
			}
		}
		/// <summary>
		/// Media type 2 maps to category 16 in an album of Category 2 and to 2 elsewhere; every
		/// other media type maps to 4.
		/// </summary>
		public ZALRELIN.Device.MediaCategoryType TK
		{
			get
			{
				if (this.AD == (ZALRELIN.Device.MediaType)2)
				{
					if (this.album.Category == (QJH)2)
					{
						return (ZALRELIN.Device.MediaCategoryType)16;
					}
					return (ZALRELIN.Device.MediaCategoryType)2;
				}
				else
				{
					return (ZALRELIN.Device.MediaCategoryType)4;
				}
			}
		}
		public System.Drawing.Size SK
		{
			get
			{
				return this.AQ.Dimensions;
			}
			set
			{
				this.AQ.Dimensions = value;
			}
		}
		public double RK
		{
			get
			{
				return this.AQ.Duration;
			}
			set
			{
				this.AQ.Duration = value;
			}
		}
		/// <summary>
		/// UK, VK, WK and XK hold no data: getters return empty or zero and setters discard the
		/// value.
		/// </summary>
		public string UK
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}
		public string VK
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}
		public string WK
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}
		public int XK
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
		public bool SX
		{
			get
			{
				return this.AQ.HasCompanion;
			}
		}
		public string CompanionFileName
		{
			get
			{
				return this.AQ.CompanionFileName;
			}
		}
		public string CompanionPath
		{
			get
			{
				return this.AQ.CompanionPath;
			}
		}
		/// <summary>
		/// True when bit 256 of Flags is set.
		/// </summary>
		public bool TX
		{
			get
			{
				return (this.AQ.Flags & (DJH)256) == (DJH)256;
			}
		}
	}
}

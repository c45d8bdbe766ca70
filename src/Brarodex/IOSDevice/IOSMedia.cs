/*
 * Represents one media item of an iOS device as a wrapper over a MediaRecord, exposing the
 * record's fields through many media interfaces and turning sync requests into device tasks. An
 * item built from a file path gets a category the device supports and a fresh record, and is
 * marked Local; an item built from an existing record keeps the Default flags. Sync methods pick a
 * task by the base SyncState and these flags, and completion handlers clear the flags again.
 * MediaRecord keeps numeric and date fields as plain fields and string tags in a
 * PropertyDictionary that Clone copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Brarodex.IOSDevice
{
    class IOSMedia : DeviceItem<IOSMedia.MediaRecord>, IMediaItem, IMedia, IMediaEx, IMediaTags, IMediaFile, IMediaStatistics, IMediaSortInfo, IMediaArtworkInfo, IMediaSyncItem, IDeviceItem, IStorageItem, IPodcastItem, IVideoItem, IIdentifiable
    {
		/// <summary>
		/// Owning device, used for its capabilities, its media index and its scheduler queue.
		/// </summary>
		IOSDevice _device;
		
		public IOSMedia (IOSDevice d, string filepath, ZALRELIN.Device.MediaCategoryType category)
		{
			_device = d;
			
			ZALRELIN.Device.MediaCategoryType dev_fmt = d.Sync.Caps.MediaSupported;			
			// The test fails when any bit of category is missing from the supported mask, so a
			// combined category stays unchanged only if every part is supported.
			if ((dev_fmt & category) != category)
			{
				// device doesn't support the category, let's try something else...
				switch (category)
				{
				    // Image variants fall back to Thumbnail and Video to Image; e.g. an
				    // unsupported Panorama becomes Thumbnail. Every other category, Lyrics and
				    // Music included, keeps the requested value.
				    case ZALRELIN.Device.MediaCategoryType.Cover:
				    case ZALRELIN.Device.MediaCategoryType.LongImage:
				    case ZALRELIN.Device.MediaCategoryType.Panorama:
				    case ZALRELIN.Device.MediaCategoryType.TrueAspect:
                    case ZALRELIN.Device.MediaCategoryType.FullImage:
                        category = ZALRELIN.Device.MediaCategoryType.Thumbnail;
                        break;
 					case ZALRELIN.Device.MediaCategoryType.Video:
						category = ZALRELIN.Device.MediaCategoryType.Image;
						break;
					case ZALRELIN.Device.MediaCategoryType.Lyrics:
						category = ZALRELIN.Device.MediaCategoryType.Lyrics;
						break;
					case ZALRELIN.Device.MediaCategoryType.Music:
						category = ZALRELIN.Device.MediaCategoryType.Music;
						break;
				}
			}

			// From gives the record a new Id, sets SyncId to it and fills names and times; it
			// throws ArgumentException when the path has no leaf name, so the item is never
			// constructed.
			Record.From (filepath, category);
			
			// Local marks an item made on this side: a Modified sync then refreshes without a
			// device task and a Removed sync builds no task, until a content sync completes and
			// clears the flag.
			mSyncState = MediaSyncState.Local;
		}
		
		/// <summary>
		/// Flag set combining Local, Updated and ContentPending, read by CreateSyncTask and exposed
		/// as SyncFlags.
		/// </summary>
		protected MediaSyncState mSyncState = MediaSyncState.Default;

		/// <summary>
		/// Wraps a record already known, leaving the flags at their Default value.
		/// </summary>
		public IOSMedia(IOSDevice d, MediaRecord md)
			:base(md)
		{
			_device = d;
		}
		
		/// <summary>
		/// Swaps the record without touching the sync flags.
		/// </summary>
		public void SetMediaRecord(MediaRecord md)
		{
			Record = md;
		}
		
		public ITask Sync(ZALRELIN.Device.SyncItemCompletedHandler Handler, object UserData)
		{
			// Registers the built task with the device and returns the same object, so the caller
			// can follow it.
			GenericTask result = this.CreateSyncTask(Handler, UserData);
			
			this.Device.AddChildTask(result);

			return result;
		}

		/// <summary>
		/// Chooses by SyncState: Created builds an Add task; Removed builds a RemoveMediaTask
		/// unless the item is Local; Modified on a Local item refreshes and reports Success to
		/// Handler at once; Modified on a non-Local item builds a Modify task only if none is
		/// outstanding. Every other state, and the skipped cases, returns null.
		/// </summary>
		internal GenericTask CreateSyncTask (ZALRELIN.Device.SyncItemCompletedHandler Handler, object UserData)
		{
			SyncTask result = null;
			
			switch (base.SyncState)
			{
				case ItemSyncState.Created:
					result = this.CreateSyncTask (Handler, UserData, SyncAction.Add, null);
					break;
					
				case ItemSyncState.Modified:
					if ((mSyncState & MediaSyncState.Local) != MediaSyncState.Local)
					{
						if ((mSyncState & MediaSyncState.Updated) != MediaSyncState.Updated)
						{
							// Setting Updated before the task exists makes a second Modified
							// request return null until SyncCompletedModify clears the flag.
							mSyncState |= MediaSyncState.Updated;
							result = this.CreateSyncTask (Handler, UserData, SyncAction.Modify, new ZALRELIN.Device.SyncCompletedHandler (this.SyncCompletedModify));
						}
					}
					else
					{
						Refresh ();
						// Handler is optional; with none, the refresh happens silently.
						if (Handler != null)
							Handler (this, new ZALRELIN.Device.SyncItemCompletedEventArgs (UserData, this, SyncResult.Success, 0, string.Empty, SyncAction.Modify));
					}
					break;
					
				case ItemSyncState.Removed:
					if ((mSyncState & MediaSyncState.Local) != MediaSyncState.Local)
						result = new RemoveMediaTask ((object)SyncId, this, Handler, UserData);
					break;
			}
			return result;
		}

		/// <summary>
		/// Wraps the DoSync job, which simply returns true, in an IOSDeviceTask keyed by SyncId;
		/// inc_handler is the task's completion handler and Handler the per-item one, and the
		/// notification text comes from the string table.
		/// </summary>
		private SyncTask CreateSyncTask (ZALRELIN.Device.SyncItemCompletedHandler Handler, object UserData, SyncAction action, ZALRELIN.Device.SyncCompletedHandler inc_handler)
		{
			IOSDeviceTask result = new IOSDeviceTask ((object)SyncId, this, new SyncMediaItemJob (DoSync), inc_handler, UserData, Handler, action);
			((DeviceTask)result).Notification = StringTable.Get (26600);
			return result;
		}
		
		/// <summary>
		/// Runs when a Modify task completes, whatever its result: it updates this item's index
		/// entry by Id when the device has an index, then clears Updated so the next change can be
		/// sent.
		/// </summary>
		void SyncCompletedModify (object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			MediaIndex list = _device.MediaIndex;
			if (list != null) list.Update (this.Id);
			
			mSyncState &= ~MediaSyncState.Updated;
		}
		
		bool DoSync (GenericTask task, object UserData)
		{
			return true;
		}

		/// <summary>
		/// Sets ContentPending, takes the length from source, which must be a ContentSource because
		/// of the cast, and renames the item only when the source yields a non-empty file name.
		/// </summary>
		public ITask SyncContent(IContentSource source, ZALRELIN.Device.SyncCompletedHandler Handler, object UserData)
		{
			mSyncState |= MediaSyncState.ContentPending;
			Length = ((ContentSource)source).Length;

			string name = SourceNames.GetFileName (source);
			if (!string.IsNullOrEmpty (name))
				FileName = name;

			// Delegate.Combine puts SyncContentCompleted first in the invocation list, so flags
			// are cleared and the item refreshed before the caller's handler runs; a null Handler
			// leaves only the internal one.
			UpdateContentTask result = new UpdateContentTask ((object)SyncId, this, null, source, (ZALRELIN.Device.SyncCompletedHandler)Delegate.Combine (new ZALRELIN.Device.SyncCompletedHandler (SyncContentCompleted), Handler), UserData);
			_device.AddChildTask (result);
			return result;
		}
		
		/// <summary>
		/// Clears Local and ContentPending on any result, so even a failed upload ends local-only
		/// handling; the refresh runs only on Success and skips items already Deleted.
		/// </summary>
		void SyncContentCompleted (object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Success)
			{
				if (base.SyncState != ItemSyncState.Deleted)
				{
					Refresh ();
				}
			}
			
			mSyncState &= ~(MediaSyncState.Local | MediaSyncState.ContentPending);
		}

		public ITask SaveArtwork(MediaArtwork artwork, Size size, ZALRELIN.Device.SyncCompletedHandler Handler, object UserData)
		{
			return QueueArtwork (artwork, size, Handler, UserData);
		}

		/// <summary>
		/// Unlike the other sync methods, the artwork task goes onto the scheduler queue instead of
		/// being added as a device child task.
		/// </summary>
		public ITask QueueArtwork(MediaArtwork artwork, Size size, ZALRELIN.Device.SyncCompletedHandler Handler, object UserData)
		{
			ArtworkTask result = new ArtworkTask (_device, this, artwork, size, Handler, UserData);
			_device.Sync.Scheduler.Queue.Enqueue (result);
			return result;
		}
		
		public ITask SyncArtwork(IContentSource source, ZALRELIN.Device.SyncCompletedHandler Handler, object UserData)
		{
			// Storing the source first makes HasArtwork true until the task completes and
			// SyncArtworkCompleted clears it.
			this.Record.NewArtworkSource = source;

			GenericTask result = new GenericTask((ZALRELIN.Device.SyncCompletedHandler)Delegate.Combine (new ZALRELIN.Device.SyncCompletedHandler (SyncArtworkCompleted), Handler), UserData);
			
			this.Device.AddChildTask (result);
			
			return result;
		}
		
		void SyncArtworkCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			this.Record.NewArtworkSource = null;
		}

		/// <summary>
		/// Both storage calls address the item by its Path, so they follow any change to
		/// Record.Path.
		/// </summary>
		public ITask SyncArtworkToStore(MediaArtwork artwork, ZALRELIN.Device.SyncCompletedHandler queryCompleted, object UserData)
        {
            return this.Device.Sync.Storage.SaveArtwork(this.Path, artwork, queryCompleted, UserData);
        }
        
        public Stream OpenStream(StreamTarget file, FileOptions options)
        {
        	return this.Device.Sync.Storage.OpenStream(this.Path, file, options);
        }
		
		public IOSDevice Device
		{
			get { return _device; }
		}

		public MediaSyncState SyncFlags
		{
			get { return mSyncState; }
		}

		/// <summary>
		/// Builds a new key from OwnerId and LocalId on every read; it is not cached.
		/// </summary>
		public StorageKey Key
		{
			get
			{
				StorageKeyBuilder builder = new StorageKeyBuilder ();
				return builder.Create ((object)base.OwnerId, (object)base.LocalId);
			}
		}

		public long Id
		{
			get { return Record.Id; }
			set { Record.Id = value; }
		}

		/// <summary>
		/// The getter prefers a nonzero SyncId and otherwise falls back to Id; e.g. SyncId 0 with
		/// Id 42 gives 42, and no record gives 0. The setter writes to whichever field the getter
		/// reads, though setting 0 over a nonzero SyncId makes later reads fall back to Id.
		/// </summary>
		public long SyncId
		{
			get
			{
				MediaRecord record = Record;
				if (record != null)
				{
					if (record.SyncId != 0L)
						return record.SyncId;
					return record.Id;
				}
				return 0L;
			}
			set
			{
				MediaRecord record = Record;
				if (record.SyncId != 0L)
					record.SyncId = value;
				else
					record.Id = value;
			}
		}

		/// <summary>
		/// The explicit interface form returns the same Id boxed as an object.
		/// </summary>
		object IIdentifiable.Id
		{
			get { return Record.Id; }
		}

		public long AlbumId
		{
			get { return Record.AlbumId; }
			set { Record.AlbumId = value; }
		}

		public long ArtistId
		{
			get { return Record.ArtistId; }
			set { Record.ArtistId = value; }
		}

		public long GenreId
		{
			get { return Record.GenreId; }
			set { Record.GenreId = value; }
		}

		public string MediaArtworkId
		{
			get { return Record.ArtworkId; }
			set { Record.ArtworkId = value; }
		}

		/// <summary>
		/// Read-only: nothing in this class writes the artwork path, offset, length or format id.
		/// </summary>
		public string ArtworkPath
		{
			get { return Record.artwork_path; }
		}

		public int ArtworkFormatId
		{
			get { return Record.artwork_format_id; }
		}

		public long ArtworkOffset
		{
			get { return Record.artwork_offset; }
		}

		public long ArtworkLength
		{
			get { return Record.artwork_length; }
		}

		public int Year
		{
			get { return Record.Year; }
			set { Record.Year = value; }
		}

		public int Season
		{
			get { return Record.Season; }
			set { Record.Season = value; }
		}

		public DateTime ReleasedDate
		{
			get { return Record.ReleasedDate; }
			set { Record.ReleasedDate = value; }
		}

		public int MediaKind
		{
			get { return Record.MediaKind; }
			set { Record.MediaKind = value; }
		}

		public int AlbumRating
		{
			get { return Record.AlbumRating; }
			set { Record.AlbumRating = value; }
		}

		public double Duration
		{
			get { return Record.Duration; }
			set { Record.Duration = value; }
		}

		public int Rating
		{
			get { return Record.Rating; }
			set { Record.Rating = value; }
		}

		/// <summary>
		/// Length and FileSize both read and write Record.FileSize, so setting one changes the
		/// other.
		/// </summary>
		public long Length
		{
			get { return Record.FileSize; }
			set { Record.FileSize = value; }
		}

		public DateTime AddedTime
		{
			get { return Record.AddedTime; }
			set { Record.AddedTime = value; }
		}

		public DateTime ModifiedTime
		{
			get { return Record.ModifiedTime; }
			set { Record.ModifiedTime = value; }
		}

		public IContentSource NewArtworkSource
		{
			get { return Record.NewArtworkSource; }
		}

		/// <summary>
		/// True while a new artwork source is pending; otherwise true only when ArtworkId has a
		/// character after its leading zeros, e.g. 0042 gives true while null, empty or 000 give
		/// false.
		/// </summary>
		public bool HasArtwork
		{
			get
			{
				bool result;
				if (Record.NewArtworkSource == null)
				{
					if (Record.ArtworkId != null)
						result = !string.IsNullOrEmpty (Record.ArtworkId.TrimStart ('0'));
					else
						result = false;
				}
				else
				{
					result = true;
				}
				return result;
			}
		}

		public int PlayCountUser
		{
			get { return Record.PlayCountUser; }
			set { Record.PlayCountUser = value; }
		}

		public int SampleRate
		{
			get { return Record.SampleRate; }
			set { Record.SampleRate = value; }
		}

		public int BPM
		{
			get { return Record.BPM; }
			set { Record.BPM = value; }
		}

		public int AudioFormat
		{
			get { return Record.AudioFormat; }
			set { Record.AudioFormat = value; }
		}

		public int Bitrate
		{
			get { return Record.Bitrate; }
			set { Record.Bitrate = value; }
		}

		public int TrackNumber
		{
			get { return Record.TrackNumber; }
			set { Record.TrackNumber = value; }
		}

		public int TrackCount
		{
			get { return Record.TrackCount; }
			set { Record.TrackCount = value; }
		}

		public DateTime PurchasedDate
		{
			get { return Record.PurchasedDate; }
			set { Record.PurchasedDate = value; }
		}

		public string MimeType
		{
			get { return Record.MimeType; }
			set { Record.MimeType = value; }
		}

		public string Title
		{
			get { return Record.Title; }
			set { Record.Title = value; }
		}

		public string Comment
		{
			get { return Record.Comment; }
			set { Record.Comment = value; }
		}

		public string Copyright
		{
			get { return Record.Copyright; }
			set { Record.Copyright = value; }
		}

		public string Artist
		{
			get { return Record.Artist; }
			set { Record.Artist = value; }
		}

		public string Album
		{
			get { return Record.Album; }
			set { Record.Album = value; }
		}

		public string AlbumArtist
		{
			get { return Record.AlbumArtist; }
			set { Record.AlbumArtist = value; }
		}

		public string TitleSort
		{
			get { return Record.TitleSort; }
			set { Record.TitleSort = value; }
		}

		public string AlbumSort
		{
			get { return Record.AlbumSort; }
			set { Record.AlbumSort = value; }
		}

		public string ArtistSort
		{
			get { return Record.ArtistSort; }
			set { Record.ArtistSort = value; }
		}

		public string ComposerSort
		{
			get { return Record.ComposerSort; }
			set { Record.ComposerSort = value; }
		}

		public string AlbumArtistSort
		{
			get { return Record.AlbumArtistSort; }
			set { Record.AlbumArtistSort = value; }
		}

		public string Genre
		{
			get { return Record.Genre; }
			set { Record.Genre = value; }
		}

		public string Description
		{
			get { return Record.Description; }
			set { Record.Description = value; }
		}

		public string Composer
		{
			get { return Record.Composer; }
			set { Record.Composer = value; }
		}

		public string Grouping
		{
			get { return Record.Grouping; }
			set { Record.Grouping = value; }
		}

		public long FileSize
		{
			get { return Record.FileSize; }
			set { Record.FileSize = value; }
		}

		public string FileName
		{
			get { return Record.FileName; }
			set { Record.FileName = value; }
		}

		public string Path
		{
			get { return Record.Path; }
			set { Record.Path = value; }
		}

		public string Extension
		{
			get { return Record.Extension; }
			set { Record.Extension = value; }
		}

		public StoreMediumType StoreMedium
		{
			get { return Record.StoreMedium; }
		}

		public ZALRELIN.Device.MediaType MediaType
		{
			get { return Record.MediaType; }
			set { Record.MediaType = value; }
		}

		public ZALRELIN.Device.MediaCategoryType Category
		{
			get { return Record.Category; }
			set { Record.Category = value; }
		}

        public bool Compilation
		{
			get { return Record.Compilation; }
			set { Record.Compilation = value; }
		}
		
		public int DiscNumber
		{
			get { return Record.DiscNumber; }
			set { Record.DiscNumber = value; }
		}
	
		public int DiscCount
		{
			get { return Record.DiscCount; }
			set { Record.DiscCount = value; }
		}

		public int EpisodeNumber
		{
			get { return Record.EpisodeNumber; }
			set { Record.EpisodeNumber = value; }
		}
		
		public int SkipCountUser
		{
			get { return Record.SkipCountUser; }
			set { Record.SkipCountUser = value; }
		}
		
		public int SkipCountRecent
		{
			get { return Record.SkipCountRecent; }
			set { Record.SkipCountRecent = value; }
		}
		
		public int Volume
		{
			get { return Record.Volume; }
			set { Record.Volume = value; }
		}
		
		public DateTime PlayedDate
		{
			get { return Record.PlayedDate; }
			set { Record.PlayedDate = value; }		
		}
		
		public DateTime SkippedDate
		{
			get { return Record.SkippedDate; }
			set { Record.SkippedDate = value; }
		}
		
		public string FeedURL
		{
			get { return Record.FeedURL; }
			set { Record.FeedURL = value; }
		}

		public int PlayCountRecent
		{
			get { return Record.PlayCountRecent; }
			set { Record.PlayCountRecent = value; }
		}
		
		public int SkipWhenShuffling
		{
			get { return Record.SkipWhenShuffling; }
			set { Record.SkipWhenShuffling = value; }
		}
		
		public int RememberPlaybackPosition
		{
			get { return Record.RememberPlaybackPosition; }
			set { Record.RememberPlaybackPosition = value; }
		}
		
		public IFileMediaSource Source
		{
			get { return Record.Source; }
		}
		
		public bool IsSynced
		{
			get { return Record.IsSynced; }
		}
		
		public Size MediaResolution
		{
			get { return Record.Resolution; }
		}
		
		/// <summary>
		/// Returns the record's own dictionary, not a copy, so edits here change this item's string
		/// tags.
		/// </summary>
		public StringPropertyDictionary Properties
		{
			get { return Record.properties; }
		}

        #region MediaRecord

        /// <summary>
        /// Per-item data: numeric, date and path fields are plain public fields, while the string
        /// tags below live in properties and read back as empty when absent.
        /// </summary>
        public class MediaRecord : ItemRecord
        {
            public long 			Id;
		    public long 			SyncId;
			public string 			Path;
			public string 			FileName;
			public string 			Extension;
			public string 			ArtworkId;
			public string			AlbumSort;
			public string			ArtistSort;
			public string			ComposerSort;
			public string			TitleSort;
			public string			AlbumArtistSort;
			public string 			MimeType = string.Empty;
			public long 			AlbumId;
			public long 			ArtistId;
			public long 			GenreId;
			public long 			FileSize;
			public System.Drawing.Size 		Resolution;
			public double 			Duration;
			public int 				Rating;
			public int 				Season;
			public int 				Year;
			public int 				PlayCountUser;
			public int				PlayCountRecent;
			public int 				SampleRate;
			public int 				Bitrate;
			public int 				BPM;
			public int 				TrackNumber;
			public int 				TrackCount;
			public bool				Compilation;
			public int				DiscNumber;
			public int				DiscCount;
			public int 				EpisodeNumber;
			public int				SkipCountUser;
			public int				SkipCountRecent;
			public int 				Volume;
			public System.DateTime 	AddedTime;
			public System.DateTime 	ModifiedTime;
			public System.DateTime 	PlayedDate;
			public System.DateTime 	SkippedDate;
			public System.DateTime 	PurchasedDate;
		    public System.DateTime 	ReleasedDate;
		    public int 				MediaKind;
		    public int 				AlbumRating;
		    public int 				SkipWhenShuffling;
		    public int 				RememberPlaybackPosition;
		    public int 				AudioFormat;
		    public ZALRELIN.Device.MediaType 	    MediaType;
		    public ZALRELIN.Device.MediaCategoryType 	    Category;
		    /// <summary>
		    /// Items start on Storage unless changed.
		    /// </summary>
		    public StoreMediumType      StoreMedium = StoreMediumType.Storage;
		    public IFileMediaSource 	Source;
		    public bool				    IsSynced;
    		public bool is_video;
			public string artwork_path;
            public long artwork_offset;
            public long artwork_length;
            public int artwork_format_id;
            public IContentSource NewArtworkSource;
            /// <summary>
            /// Each record starts with its own empty dictionary.
            /// </summary>
            public PropertyDictionary properties = new PropertyDictionary();
        	
        	/// <summary>
        	/// Turns invalid characters into '_', rejects a name without a leaf with
        	/// ArgumentException, gives the record a new Id that also becomes its SyncId, derives
        	/// Title, FileName and Extension from the name, stamps added and modified times with
        	/// the same local time, and resolves MimeType from the extension. Fields not named here
        	/// keep their prior values.
        	/// </summary>
        	public void From(string fileName, ZALRELIN.Device.MediaCategoryType category)
			{
				fileName = FileNames.ReplaceInvalidChars (fileName, '_');
				
				if (string.IsNullOrEmpty (VirtualPath.GetLeafName (fileName)))
					throw new ArgumentException (StringTable.Get (26611), StringTable.Get (26700));
				
				Id = IdGenerator.api ();
				SyncId = Id;
					
	            Title = VirtualPath.GetFileNameWithoutExtension(fileName);
	            FileName = VirtualPath.GetFileName (fileName);
				Extension = VirtualPath.GetExtension (fileName);
				
				Category = category;				
				this.AddedTime = this.ModifiedTime = DateTime.Now;
				
				MimeType = MimeTypes.Resolve (this.Extension);
			}
            
			/// <summary>
			/// After base.Clone, properties is replaced with a new dictionary holding the same
			/// entries, so tag edits on the clone leave this record untouched.
			/// </summary>
			public override object Clone()
			{
				MediaRecord result = (MediaRecord)base.Clone();
				
				result.properties = new PropertyDictionary (this.properties);

				return result;
			}

		    /// <summary>
		    /// A missing key reads as string.Empty; a stored null is returned as null.
		    /// </summary>
		    protected string GetValue(StringPropertyKind key)
			{
				string result;
				
				if (this.properties.TryGetValue(key, out result))
					return result;
				
				return string.Empty;
			}
			
			protected void SetValue(StringPropertyKind key, string value)
			{
				// Indexer assignment adds a missing key or overwrites an existing one, so setting
				// a tag never throws for duplicates.
				this.properties[key] = value;
			}

            public string Title
			{
				get { return this.GetValue(StringPropertyKind.Title); }
				set { this.SetValue(StringPropertyKind.Title, value); }
			}

			public string Grouping 
			{
				get { return this.GetValue(StringPropertyKind.Grouping); }
				set { this.SetValue(StringPropertyKind.Grouping, value); }
			}

			public string Comment 
			{
				get { return this.GetValue(StringPropertyKind.Comment); }
				set { this.SetValue(StringPropertyKind.Comment, value); }
			}

			public string Copyright 
			{
				get { return this.GetValue(StringPropertyKind.Copyright); }
				set { this.SetValue(StringPropertyKind.Copyright, value); }
			}

			public string Artist 
			{
				get { return this.GetValue(StringPropertyKind.Artist); }
				set { this.SetValue(StringPropertyKind.Artist, value); }
			}

			public string Album 
			{
				get { return this.GetValue(StringPropertyKind.Album); }
				set { this.SetValue(StringPropertyKind.Album, value); }
			}

			public string AlbumArtist 
			{
				get { return this.GetValue(StringPropertyKind.AlbumArtist); }
				set { this.SetValue(StringPropertyKind.AlbumArtist, value); }
			}

			public string Genre 
			{
				get { return this.GetValue(StringPropertyKind.Genre); }
				set { this.SetValue(StringPropertyKind.Genre, value); }
			}

			public string Description 
			{
				get { return this.GetValue(StringPropertyKind.Description); }
				set { this.SetValue(StringPropertyKind.Description, value); }
			}

			public string Composer 
			{
				get { return this.GetValue(StringPropertyKind.Composer); }
				set { this.SetValue(StringPropertyKind.Composer, value); }
			}
			
			public string FeedURL 
			{
				get { return this.GetValue(StringPropertyKind.FeedURL); }
				set { this.SetValue(StringPropertyKind.FeedURL, value); }
			}
			/// <summary>
			/// Thin wrapper over a Dictionary keyed by StringPropertyKind, exposed through
			/// StringPropertyDictionary and the non-generic collection interfaces.
			/// </summary>
			public class PropertyDictionary : StringPropertyDictionary, ICollection, IEnumerable
		    {
                private Dictionary<StringPropertyKind, string> properties;
                
                public PropertyDictionary()
                {
                    this.properties = new Dictionary<StringPropertyKind, string>();
                }

                public PropertyDictionary(PropertyDictionary source)
                {
                    // Copies the entries into a new dictionary; the string values themselves are
                    // shared.
                    this.properties = new Dictionary<StringPropertyKind, string>(source.properties);
                }

                public ICollection Keys
                {
                    get { return this.properties.Keys; }
                }
                
                public ICollection Values 
				{
                    get { return this.properties.Values; }
                }

                public string this[StringPropertyKind key]
                {
                    // Reading a missing key throws KeyNotFoundException; GetValue and TryGetValue
                    // return empty or false instead.
                    get { return this.properties[key]; }
                    set {this.properties[key] = value;}
                }

                #region ICollection Members

                public int Count
                {
                    get { return this.properties.Count; }
                }

                public bool IsSynchronized
                {
                    get { return ((ICollection)this.properties).IsSynchronized; }
                }

                public object SyncRoot
                {
                    get { return ((ICollection)this.properties).SyncRoot; }
                }

                #endregion

                #region IEnumerable Members

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return ((IEnumerable)this.properties).GetEnumerator();
                }

                #endregion
                
				/// <summary>
				/// Same empty-string fallback as the record's GetValue, for callers holding only
				/// the dictionary.
				/// </summary>
				internal string GetValue(StringPropertyKind key)
				{
					string result;
					
					if (this.TryGetValue(key, out result))
						return result;
					
					return string.Empty;
				}

				public bool TryGetValue(StringPropertyKind key, out string value)
				{
					return this.properties.TryGetValue(key, out value);
				}

	            /// <summary>
	            /// Unlike the indexer, Add throws ArgumentException when the key is already
	            /// present.
	            /// </summary>
	            public void Add(StringPropertyKind kind, string value)
	            {
	                this.properties.Add(kind, value);
	            }

                public bool Contains(StringPropertyKind key)
                {
                    return this.properties.ContainsKey(key);
                }

                /// <summary>
                /// The cast works because the dictionary's enumerator implements
                /// IDictionaryEnumerator, so callers can read Key, Value and Entry for each pair.
                /// </summary>
                public IDictionaryEnumerator GetEnumerator()
                {
                    return (IDictionaryEnumerator)this.properties.GetEnumerator();
                }

                /// <summary>
                /// Removing a missing key does nothing.
                /// </summary>
                public void Remove(StringPropertyKind key)
                {
                    bool removed = this.properties.Remove(key);
                }

                /// <summary>
                /// The target array must suit the dictionary's own CopyTo, such as an array of
                /// KeyValuePair entries, DictionaryEntry or object.
                /// </summary>
                public void CopyTo(Array array, int index)
                {
                    ((ICollection)this.properties).CopyTo(array, index);
                }
            }
		}
		#endregion MediaRecord
    }
}

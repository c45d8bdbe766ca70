/*
 * Media holds the metadata of one library item. Numeric, date, flag and size values live in plain
 * private fields. The string values (Name, Path, Album and the rest) live in a nested dictionary
 * keyed by MediaPropertyKind. String getters go through StringProperty, which returns String.Empty
 * for a kind that was never set. Setters write through the dictionary indexer. The Properties
 * accessor hands out that same dictionary, so entries added or removed through it show up in the
 * string properties and the reverse.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using System.Drawing;

using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.IOS
{
	/// <summary>
	/// The IMediaMetaInfo members are mostly pass-through accessors over the fields below; only the
	/// string members and the two explicit interface dates add any logic.
	/// </summary>
	public class Media : IMediaMetaInfo
	{
		#region Declare local variables
		private System.Int64 _Id;
		private System.Int32 _Season;
		private System.Int32 _Year;
		private System.DateTime _ReleaseDate;
		private System.Int32 _Rating;
		private System.DateTime _PurchaseDate;
		private System.Double _Duration;
		private MediaDBType _MediaType;
        private MediaDBCategoryType _Category;
		private System.DateTime _AddedTime;
		private System.DateTime _ModifiedTime;
		private System.Int64 _FileSize;
		private System.Drawing.Size _Resolution;
		private System.Int32 _PlayCountUser;
		private System.Int32 _PlayCountRecent;
		private System.Int32 _SampleRate;
		private System.Int32 _Bitrate;
		private System.Int32 _BPM;
		private System.Int32 _TrackNumber;
		private System.Int32 _TrackCount;
		private bool _Compilation;
		private System.Int32 _DiscNumber;
		private System.Int32 _DiscCount;
		private System.Int32 _EpisodeNumber;
		private System.Int32 _SkipCountUser;
		private System.Int32 _SkipCountRecent;
		private System.Int32 _Volume;
		private System.DateTime _LastPlayDate;
		private System.DateTime _LastSkipDate;
		private System.Int32 _MediaKind;
		private System.Int32 _AlbumRating;
		private System.Int32 _SkipWhenShuffling;
		private System.Int32 _RememberPlaybackPosition;
		/// <summary>
		/// Created at construction and never reassigned, so StringProperty and Properties never see
		/// it null; every string property of this item shares this one instance.
		/// </summary>
		protected MediaPropertys _MediaPropertys = new MediaPropertys();
		#endregion	
		/// <summary>
		/// A new item has every numeric field at zero, every date at DateTime.MinValue, Resolution
		/// at 0x0 and an empty string dictionary, so each string property reads as String.Empty
		/// until set.
		/// </summary>
		public Media ()
		{
		}
		#region Implement interface IMediaMetaInfo
		public System.Int64 Id {
			get { 
				return _Id;
			}
			set {
				_Id = value;
			}
		}
		public System.Int32 Season {
			get { 
				return _Season;
			}
			set {
				_Season = value;
			}
		}
		public System.Int32 Year {
			get { 
				return _Year;
			}
			set {
				_Year = value;
			}
		}
		public System.DateTime ReleaseDate {
			get { 
				return _ReleaseDate;
			}
			set {
				_ReleaseDate = value;
			}
		}
		public System.Int32 Rating {
			get { 
				return _Rating;
			}
			set {
				_Rating = value;
			}
		}
		public System.DateTime PurchaseDate {
			get { 
				return _PurchaseDate;
			}
			set {
				_PurchaseDate = value;
			}
		}
		/// <summary>
		/// This explicit member is reachable only through an IMediaMetaInfo reference and shares
		/// _PurchaseDate with PurchaseDate, so writing either name changes both.
		/// </summary>
		System.DateTime IMediaMetaInfo.PurchasedDate {
			get { return _PurchaseDate; }
			set { _PurchaseDate = value; }
		}
		/// <summary>
		/// Same pattern as PurchasedDate: ReleasedDate and ReleaseDate read and write the single
		/// _ReleaseDate field.
		/// </summary>
		System.DateTime IMediaMetaInfo.ReleasedDate {
			get { return _ReleaseDate; }
			set { _ReleaseDate = value; }
		}
		
		public System.Double Duration {
			get { 
				return _Duration;
			}
			set {
				_Duration = value;
			}
		}
		public MediaDBType MediaType {
			get { 
				return _MediaType;
			}
			set {
				_MediaType = value;
			}
		}
        /// <summary>
        /// The category our media's in
        /// </summary>
        public MediaDBCategoryType Category
        {
            get
            {
                return _Category;
            }
            set
            {
                _Category = value;
            }
        }
		public System.DateTime AddedTime {
			get { 
				return _AddedTime;
			}
			set {
				_AddedTime = value;
			}
		}
		public System.DateTime ModifiedTime {
			get { 
				return _ModifiedTime;
			}
			set {
				_ModifiedTime = value;
			}
		}
		public System.Int64 FileSize {
			get { 
				return _FileSize;
			}
			set {
				_FileSize = value;
			}
		}
		public System.Drawing.Size Resolution {
			get { 
				return _Resolution;
			}
			set {
				_Resolution = value;
			}
		}
		public System.Int32 PlayCountUser {
			get { 
				return _PlayCountUser;
			}
			set {
				_PlayCountUser = value;
			}
		}
		public System.Int32 PlayCountRecent {
			get { 
				return _PlayCountRecent;
			}
			set {
				_PlayCountRecent = value;
			}
		}
		public System.Int32 SampleRate {
			get { 
				return _SampleRate;
			}
			set {
				_SampleRate = value;
			}
		}
		public System.Int32 Bitrate {
			get { 
				return _Bitrate;
			}
			set {
				_Bitrate = value;
			}
		}
		public System.Int32 BPM {
			get { 
				return _BPM;
			}
			set {
				_BPM = value;
			}
		}
		public System.Int32 TrackNumber {
			get { 
				return _TrackNumber;
			}
			set {
				_TrackNumber = value;
			}
		}
		public System.Int32 TrackCount {
			get { 
				return _TrackCount;
			}
			set {
				_TrackCount = value;
			}
		}
		/// <summary>
		/// The getter yields String.Empty when Name was never set, but assigning null stores a null
		/// entry, and the getter then returns null because the key exists.
		/// </summary>
		public System.String Name {
			get { 
				return StringProperty(MediaPropertyKind.Name);
			}
			set {
				_MediaPropertys[MediaPropertyKind.Name] = value;
			}
		}
		/// <summary>
		/// Like Name, an unset Path reads as String.Empty while an explicitly stored null reads
		/// back as null.
		/// </summary>
		public System.String Path {
			get { 
				return StringProperty(MediaPropertyKind.Path);
			}
			set {
				_MediaPropertys[MediaPropertyKind.Path] = value;
			}
		}

		public System.String Description {
			get { 
				return StringProperty(MediaPropertyKind.Description);
			}
			set {
				_MediaPropertys[MediaPropertyKind.Description] = value;
			}
		}
		public System.String Comments {
			get { 
				return StringProperty(MediaPropertyKind.Comments);
			}
			set {
				_MediaPropertys[MediaPropertyKind.Comments] = value;
			}
		}
		public System.String Composer {
			get { 
				return StringProperty(MediaPropertyKind.Composer);
			}
			set {
				_MediaPropertys[MediaPropertyKind.Composer] = value;
			}
		}
		public System.String FeedURL {
			get { 
				return StringProperty(MediaPropertyKind.FeedURL);
			}
			set {
				_MediaPropertys[MediaPropertyKind.FeedURL] = value;
			}
		}
		public System.String Album {
			get { 
				return StringProperty(MediaPropertyKind.Album);
			}
			set {
				_MediaPropertys[MediaPropertyKind.Album] = value;
			}
		}
		public System.String Artist {
			get { 
				return StringProperty(MediaPropertyKind.Artist);
			}
			set {
				_MediaPropertys[MediaPropertyKind.Artist] = value;
			}
		}
		public System.String AlbumArtist {
			get { 
				return StringProperty(MediaPropertyKind.AlbumArtist);
			}
			set {
				_MediaPropertys[MediaPropertyKind.AlbumArtist] = value;
			}
		}
		public System.String Genre {
			get { 
				return StringProperty(MediaPropertyKind.Genre);
			}
			set {
				_MediaPropertys[MediaPropertyKind.Genre] = value;
			}
		}
		public System.Boolean Compilation {
			get { 
				return _Compilation;
			}
			set {
				_Compilation = value;
			}
		}
		public System.Int32 DiscNumber {
			get { 
				return _DiscNumber;
			}
			set {
				_DiscNumber = value;
			}
		}
		public System.Int32 DiscCount {
			get { 
				return _DiscCount;
			}
			set {
				_DiscCount = value;
			}
		}
		public System.Int32 EpisodeNumber {
			get { 
				return _EpisodeNumber;
			}
			set {
				_EpisodeNumber = value;
			}
		}
		public System.Int32 SkipCountUser {
			get { 
				return _SkipCountUser;
			}
			set {
				_SkipCountUser = value;
			}
		}
		public System.Int32 SkipCountRecent {
			get { 
				return _SkipCountRecent;
			}
			set {
				_SkipCountRecent = value;
			}
		}
		public System.Int32 Volume {
			get { 
				return _Volume;
			}
			set {
				_Volume = value;
			}
		}
		public System.DateTime LastPlayDate {
			get { 
				return _LastPlayDate;
			}
			set {
				_LastPlayDate = value;
			}
		}
		public System.DateTime LastSkipDate {
			get { 
				return _LastSkipDate;
			}
			set {
				_LastSkipDate = value;
			}
		}
		public System.Int32 MediaKind {
			get { 
				return _MediaKind;
			}
			set {
				_MediaKind = value;
			}
		}
		public System.Int32 AlbumRating {
			get { 
				return _AlbumRating;
			}
			set {
				_AlbumRating = value;
			}
		}
		public System.Int32 SkipWhenShuffling {
			get { 
				return _SkipWhenShuffling;
			}
			set {
				_SkipWhenShuffling = value;
			}
		}
		public System.Int32 RememberPlaybackPosition {
			get { 
				return _RememberPlaybackPosition;
			}
			set {
				_RememberPlaybackPosition = value;
			}
		}
		/// <summary>
		/// Whether the library holds artwork for this item.
		/// </summary>
		public bool HasArtwork { get; set; }
		#endregion
		#region Helper Methods
		/// <summary>
		/// Returns the live inner dictionary rather than a copy, so a caller's Add or Remove
		/// changes what Name, Album and the other string properties return.
		/// </summary>
		public IMediaPropertyDictionary Properties
		{
			get{
                return _MediaPropertys;
			}
		}
		
		/// <summary>
		/// Delegates to the nested dictionary so subclasses can read any MediaPropertyKind with the
		/// same missing-means-empty rule the public string properties use.
		/// </summary>
		protected string StringProperty(MediaPropertyKind kind)
		{
            return _MediaPropertys.StringProperty(kind);
		}
		#endregion
		/// <summary>
		/// Wraps a generic Dictionary so the string values can be exposed through
		/// IMediaPropertyDictionary and the non-generic collection interfaces; every member
		/// forwards to _MediaProperty.
		/// </summary>
		protected class MediaPropertys : IMediaPropertyDictionary, System.Collections.ICollection, System.Collections.IEnumerable
		{
			private Dictionary<MediaPropertyKind, string> _MediaProperty = new Dictionary<MediaPropertyKind, string>();
			#region IDictionary implementations
			/// <summary>
			/// Returns the dictionary's own key collection, which reflects later additions and
			/// removals instead of a snapshot.
			/// </summary>
			public System.Collections.ICollection Keys {
			   get {
				   return _MediaProperty.Keys;
			   }
			}
			
			public System.Collections.ICollection Values {
			   get {
				   return _MediaProperty.Values;
			   }
			}
			
			/// <summary>
			/// Reading a kind that is absent throws KeyNotFoundException, unlike StringProperty.
			/// Writing adds the kind or overwrites an existing value, so setting Album twice keeps
			/// only the second value.
			/// </summary>
			public string this [MediaPropertyKind key] {
			   get {
				   return _MediaProperty[key];
			   }
			   set {
				   _MediaProperty[key] = value;
			   }
			}
			#endregion
			#region ICollection Members
			public int Count
			{
			    get{
			        return _MediaProperty.Count;
			    }
			}
			
			/// <summary>
			/// A plain Dictionary reports false here, so a caller that shares the collection across
			/// threads has to lock SyncRoot itself.
			/// </summary>
			public bool IsSynchronized
			{
			    get{
			        return ((System.Collections.ICollection)_MediaProperty).IsSynchronized;
			    }
			}
			
			public object SyncRoot
			{
			    get{
			        return((System.Collections.ICollection)_MediaProperty).SyncRoot;
			    }
			}
			
			/// <summary>
			/// Example: with Composer never set, TryGetValue fails and "" is returned; after
			/// Composer = "X" it returns "X".
			/// </summary>
			internal string StringProperty(MediaPropertyKind kind)
			{
				string value;
				if(!TryGetValue(kind, out value))
				{
					value = String.Empty;
				}
				return value;
			}

			public bool TryGetValue(MediaPropertyKind key, out string value)
			{
			    return _MediaProperty.TryGetValue(key, out value);
			}
			
			/// <summary>
			/// Unlike the indexer, Add throws ArgumentException when the kind is already present,
			/// so adding Name after the Name property was assigned fails.
			/// </summary>
			public void Add(MediaPropertyKind kind, string value)
			{
			    _MediaProperty.Add(kind, value);
			}
			
			public bool Contains(MediaPropertyKind key)
			{
			    return _MediaProperty.ContainsKey(key);
			}
			/// <summary>
			/// Dictionary's struct enumerator implements IDictionaryEnumerator, so the cast
			/// succeeds; it boxes the enumerator, and a C# foreach over a MediaPropertys variable
			/// binds to this method.
			/// </summary>
			public IDictionaryEnumerator GetEnumerator()
			{
			    return (IDictionaryEnumerator)_MediaProperty.GetEnumerator();
			}
			/// <summary>
			/// Removing a kind that is not present leaves the dictionary unchanged, and the caller
			/// is not told whether anything was removed.
			/// </summary>
			public void Remove(MediaPropertyKind key)
			{
			    bool ret = _MediaProperty.Remove(key);
			}
			/// <summary>
			/// Goes through the dictionary's non-generic CopyTo, which accepts arrays of
			/// KeyValuePair, DictionaryEntry or object and throws for other element types or when
			/// the array is too small from index.
			/// </summary>
			public void CopyTo(System.Array array, int index)
			{
			    ((System.Collections.ICollection)_MediaProperty).CopyTo(array, index);
			}
			#endregion
			#region IEnumerable Members
			/// <summary>
			/// Used only when the object is seen as a plain IEnumerable; it walks the same entries
			/// as the public GetEnumerator.
			/// </summary>
			IEnumerator IEnumerable.GetEnumerator()
			{
			    return ((IEnumerable)_MediaProperty).GetEnumerator();
			}
			#endregion
		}
	}	
}

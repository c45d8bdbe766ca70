using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.IOS
{
	/// <summary>
	/// Id, title, description, dates, flags and smart data are fixed by the constructor and exposed
	/// read-only. The playback fields below are public and can be written at any time.
	/// </summary>
	public class PlayListBase : IPlayListInfo
	{
		private long _Id;
		private string _Title;
		private string _Description;
		private DateTime _CreateTime;
		private bool _Smart;
		private bool _Hidden;

        private byte[] _SmartCriteria;
        private byte[] _SmartInfo;
		
        /// <summary>
        /// The two byte arrays are stored as given, not copied, and either may be null. Changes
        /// made by the caller to those arrays show through SmartCriteria and SmartInfo.
        /// </summary>
        public PlayListBase(
            Int64 id,
            String title,
            String description,
            DateTime createTime,
            Boolean smart,
            Boolean hidden,
            byte [] smartCriteria,
            byte [] smartInfo)
		{
			this._Id = id;
			this._Title = title;
			this._Description = description;
			this._CreateTime = createTime;
			this._Smart = smart;
            this._Hidden = hidden;
            this._SmartCriteria = smartCriteria;
            this._SmartInfo = smartInfo;
		}
		
		public Int64 Id
		{
			get
			{
				return _Id;
			}
		}
		
		public String Title
		{
			get
			{
				return _Title;
			}
		}
		
		public String Description
		{
			get
			{
				return _Description;
			}
		}
        /// <summary>
        /// Last modification time of the playlist
        /// </summary>
        public DateTime ModifyTime;

        /// <summary>
        /// When the playlist was created
        /// </summary>
        public DateTime CreateTime
		{
			get
			{
				return _CreateTime;
			}
		}

		public bool Smart
		{
			get
			{
				return this._Smart;
			}
		}

		public bool Hidden
		{
			get
			{
				return this._Hidden;
			}
		}

		/// <summary>
        /// Used with dumb playlists to notify the device that it should use shuffle order when playing back
		/// </summary>
		public bool Shuffled;
		
		/// <summary>
        /// Used to signal the device that it should reverse playback order
		/// </summary>
		public bool Reversed;

        /// <summary>
        /// The constructor never sets these playback fields, so they start as false or 0 until the
        /// caller assigns them.
        /// </summary>
        public int PlayOrder;		

		/// <summary>
		/// For smart playlists, the serialized criteria used to build the playlist
		/// </summary>
		public Byte[] SmartCriteria
		{
			get
			{
				return this._SmartCriteria;
			}
		}

		/// <summary>
        /// For smart playlists, a serialized description of the playlist entries
		/// </summary>
		public Byte[] SmartInfo
		{
			get
			{
				return this._SmartInfo;
			}
		}

        /// <summary>
        /// When playing back, should we use shuffle order
        /// </summary>
        public bool ShuffleItems;

        public int AlbumFieldOrder;
	}
}

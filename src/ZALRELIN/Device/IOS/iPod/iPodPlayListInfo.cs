/*
 * Holds one iPod playlist's metadata behind the IPlayListInfo properties, each backed by a private
 * field that is stored and returned without checks. Callers either use the constructor that fills
 * the core fields or the parameterless one followed by setters. Only DistinguishedKind translates
 * data: the raw integer kind is mapped to the enum when read, and the enum is cast back to an
 * integer when written.
 */
using System;
using MobileDevice;
namespace ZALRELIN.Device.IOS.iPod
{
	/// <summary>
	/// iPod播放列表类
	/// </summary>
	public class iPodPlayListInfo : IPlayListInfo
	{
		/// <summary>
		/// PlaylistId
		/// </summary>
		private long m_id;
		/// <summary> 
		/// Title
		/// </summary>
		private string m_title;
		/// <summary> 
		/// Description
		/// </summary>
		private string m_description;
		/// <summary> 
		/// 创建时间
		/// </summary>
		private DateTime m_createTime;
		/// <summary> 
		/// 修改日期
		/// </summary>
		private DateTime m_modifiedTime;
		/// <summary> 
		/// 互动播放列表
		/// </summary>
		private bool m_smart;
		/// <summary> 
		/// 隐藏
		/// </summary>
		private bool m_hidden;
		/// <summary> 
		/// folderType
		/// </summary>
		private bool m_isFolder;
		/// <summary> 
		/// ParentId
		/// </summary>
		private long m_parentId;
		/// <summary> 
		/// NameOrder
		/// </summary>
		private int m_nameOrder;
		/// <summary> 
		/// 类型ID
		/// </summary>
		private int m_distinguishedKind;
		/// <summary>
		/// Raw smart-playlist criteria bytes; SmartCriteria hands out and stores this same array
		/// reference, so changes made through it by a caller show up here.
		/// </summary>
		private byte[] m_criteria;
		/// <summary>
		/// Media kind kept as a raw integer with no mapping, unlike m_distinguishedKind.
		/// </summary>
		private int m_mediaKind;
		/// <summary> 
		/// 是否来自iTunesDB
		/// </summary>
		private bool m_isFromDB;

		/// <summary>
		/// Leaves every field at its default (0, null, false, DateTime.MinValue) so the properties
		/// can be filled one by one.
		/// </summary>
		public iPodPlayListInfo()
        {
        }

		/// <summary>
		/// Sets only the listed fields; ParentId, IsFolder, NameOrder, ModifiedTime, SmartCriteria,
		/// MediaKind and IsFromDB keep their defaults until set through properties.
		/// </summary>
		public iPodPlayListInfo(long id, string title, string description, DateTime createTime, bool smart,
             int distinguishedKind, bool hidden, bool smartgenius)
        {
			m_id = id;
			m_title = title;
			m_description = description;
			m_createTime = createTime;
			m_smart = smart;
			m_distinguishedKind = distinguishedKind;
			m_hidden = hidden;
        }
        #region IPlayListInfo成员

        /// <summary>
        /// Id
        /// </summary>
        public long Id
        {
			get { return this.m_id; }
			set { this.m_id = value; }
        }
		/// <summary>
		/// 父Id
		/// </summary>
		public long ParentId
		{
			get { return this.m_parentId; }
			set { this.m_parentId = value; }
		}
        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {
			get { return this.m_title; }
			set { this.m_title = value; }
        }
        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
			get { return this.m_description; }
			set { this.m_description = value; }
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
			get { return this.m_createTime; }
			set { this.m_createTime = value; }
        }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime ModifiedTime
        {
			get { return this.m_modifiedTime; }
			set { this.m_modifiedTime = value; }
        }
        /// <summary>
        /// 互动播放列表
        /// </summary>
        public bool Smart
        {
			get { return this.m_smart; }
			set { this.m_smart = value; }
        }
        /// <summary>
        /// 隐藏
        /// </summary>
        public bool Hidden
        {
			get { return this.m_hidden; }
			set { this.m_hidden = value; }
        }
		/// <summary>
		/// 是否目录
		/// </summary>
		public bool IsFolder
		{
			get { return this.m_isFolder; }
			set { this.m_isFolder = value; }
		}

		/// <summary>
		/// 名称顺序
		/// </summary>
		public int NameOrder
		{
			get { return this.m_nameOrder; }
			set { this.m_nameOrder = value; }
		}
        /// <summary>
        /// 类型ID
        /// </summary>
        public DistinguishedKind DistinguishedKind
        {
			get
			{
				// Any raw value other than 11 or 34, including 0 from a default-constructed
				// instance, reads as Common.
				DistinguishedKind kind = DistinguishedKind.Common;
				switch (this.m_distinguishedKind)
				{
					// For example, a raw kind of 11 yields Podcast and 34 yields iTunesU.
					case 11:
						kind = DistinguishedKind.Podcast;
						break;
					case 34:
						kind = DistinguishedKind.iTunesU;
						break;
				}
				return kind;
			}
			// Stores the enum's underlying integer, so a later read returns Podcast or iTunesU
			// only if that integer is 11 or 34; otherwise it reads back as Common.
			set { this.m_distinguishedKind = (int)value; }
        }

		public byte[] SmartCriteria
		{
			get { return this.m_criteria; }
			set { this.m_criteria = value; }
		}

		public byte[] SmartInfo
		{
			get
			{
				return null;
			}
		}

		public int MediaKind
		{
			get { return this.m_mediaKind; }
			set { this.m_mediaKind = value; }
		}

		/// <summary>
		/// 是否从DB中读取
		/// </summary>
		public bool IsFromDB
		{
			get { return this.m_isFromDB; }
			set { m_isFromDB = value; }
		}
		#endregion
	}
}

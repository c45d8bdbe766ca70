/*
 * Plain data holders with no behaviour of their own. MessageInfo_IOS carries one message's column
 * values, plus device and local paths for its attachment image and preview. ImageDirname groups a
 * phone number, a message id, a position and two DirName values, and each DirName holds two bytes
 * and an integer.
 */
namespace ZALRELIN.Device.IOS.SmartPhone
{
	/// <summary>
	/// @ Messages结构体
	/// </summary>
	public class MessageInfo_IOS
	{
		public MessageInfo_IOS()
		{}
		#region Model
        public string phone_number;
        public bool msg_bool_image;
        public string msg_devrootpath;
        public string msg_devchildpath;
        public string msg_image_devpath;
        public string msg_imange_path;
        public string msg_image_name;
        public string msg_preview_devpath;
        public string msg_preview_path;

		public int msg_has_dd_results;

		public string msg_attachment_uti;

		public string msg_attachment_type;

        public int msg_attachment_ROWID;
        public string msg_attachment_guid;
        public int msg_ROWID;
        public string msg_GUID;
        public string msg_text;
        public int msg_handle_id;
        public int msg_chat_id;
        public string msg_account;
        public string msg_account_guid;
        public string msg_roomname;
        public int msg_error;
        public int msg_date;
        public int msg_date_read;
        public int msg_date_delivered;
        public int msg_is_delivered;
        public int msg_is_from_me;
        public int msg_is_read;
        public int msg_is_sent;
        public int msg_cache_has_attachments;

        /// <summary>
        /// Kept as raw bytes; this class never parses them.
        /// </summary>
        public byte[] msg_attributedBody;
        public int msg_group_id;
        public int group_member_id;
        public int msg_association_id;
        public byte[] msg_recipients;
		#endregion Model

	}

    /// <summary>
    /// @ 图片查询条件
    /// </summary>
    public class ImageDirname
    {
        public ImageDirname()
        { }
        /// <summary>
        /// Starts as an empty string, so a new instance never has a null phone number.
        /// </summary>
        public string phonenum = string.Empty;
        public int msg_id;
        /// <summary>
        /// rootdir and childdir start as null because the constructor does not create them, so
        /// callers must assign both before reading their bytes.
        /// </summary>
        public DirName rootdir;
        public DirName childdir;
        public int npos;
    }

    /// <summary>
    /// @ 图片目录
    /// </summary>
    public class DirName
    {
        public DirName()
        { }
        public byte dirhigh;
        public byte dirlow;
        public int timetmp;
    }
}

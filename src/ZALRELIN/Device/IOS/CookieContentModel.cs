/*
 * Plain data holders with no logic. CookieContentModel keeps raw byte slices, integer offsets and
 * sizes, decoded text, and an ordered list of strings for one cookie entry. NoteiCloudCmd carries
 * a server id, a store name and a flag. PrimaryKey carries an id, a name and two integers. None of
 * these classes checks or links its fields, so keeping the byte arrays, offsets and text
 * consistent is up to whoever fills them.
 */
using System.Collections.Generic;
using System;

namespace ZALRELIN.Device.IOS
{
    public class CookieContentModel
    {
        /// <summary>
        /// Starts true, so every new entry counts as checked until a caller clears it.
        /// </summary>
        private bool _isChecked = true;

        /// <summary>
        /// Offset and size start at 0. Nothing here checks that they match the length of the byte
        /// arrays.
        /// </summary>
        private int _cookieOffset = 0;
        private int _cookieSize = 0;
        /// <summary>
        /// All raw byte slices start null, not empty. Readers must null-check before using Length
        /// or indexing.
        /// </summary>
        private byte[] _createDate = null;
        private byte[] _endcook = null;
        private byte[] _expirationDate = null;
        private byte[] _flags = null;
        private byte[] _nameByte = null;
        private byte[] _pathByte = null;
        private byte[] _unkonw2Byte = null;
        private byte[] _unkonwByte = null;
        private byte[] _urlByte = null;
        private byte[] _valueByte = null;
        /// <summary>
        /// These offsets are separate from the matching byte arrays and text. Nothing here derives
        /// one from another.
        /// </summary>
        private int _nameOffset = 0;
        private int _pathOffset = 0;
        private int _urlOffset = 0;
        private int _valueOffset = 0;

        /// <summary>
        /// Text fields start as empty strings, so they are non-null by default, unlike the byte
        /// arrays.
        /// </summary>
        private string _nameText = string.Empty;
        /// <summary>
        /// Starts as an empty list, but the setter accepts any list, including null.
        /// </summary>
        private List<string> _orderContent = new List<string>();
        private string _pathText = string.Empty;
        private string _urlText = string.Empty;
        private string _valueText = string.Empty;

        public int CookieOffset
        {
            get { return _cookieOffset; }
            set { _cookieOffset = value; }
        }

        public int CookieSize
        {
            get { return _cookieSize; }
            set { _cookieSize = value; }
        }

        public byte[] CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }

        public byte[] Endcook
        {
            get { return _endcook; }
            set { _endcook = value; }
        }

        public byte[] ExpirationDate
        {
            get { return _expirationDate; }
            set { _expirationDate = value; }
        }

        public byte[] Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; }
        }

        public byte[] NameByte
        {
            get { return _nameByte; }
            set { _nameByte = value; }
        }

        public int NameOffset
        {
            get { return _nameOffset; }
            set { _nameOffset = value; }
        }

        public string NameText
        {
            get { return _nameText; }
            set { _nameText = value; }
        }

        /// <summary>
        /// Returns the stored list itself, so changes made through the getter affect this model
        /// directly.
        /// </summary>
        public List<string> OrderContent
        {
            get { return _orderContent; }
            set { _orderContent = value; }
        }

        public byte[] PathByte
        {
            get { return _pathByte; }
            set { _pathByte = value; }
        }

        public int PathOffset
        {
            get { return _pathOffset; }
            set { _pathOffset = value; }
        }

        public string PathText
        {
            get { return _pathText; }
            set { _pathText = value; }
        }

        public byte[] Unkonw2Byte
        {
            get { return _unkonw2Byte; }
            set { _unkonw2Byte = value; }
        }

        public byte[] UnkonwByte
        {
            get { return _unkonwByte; }
            set { _unkonwByte = value; }
        }

        public byte[] UrlByte
        {
            get { return _urlByte; }
            set { _urlByte = value; }
        }

        public int UrlOffset
        {
            get { return _urlOffset; }
            set { _urlOffset = value; }
        }

        public string UrlText
        {
            get { return _urlText; }
            set { _urlText = value; }
        }

        public byte[] ValueByte
        {
            get { return _valueByte; }
            set { _valueByte = value; }
        }

        public int ValueOffset
        {
            get { return _valueOffset; }
            set { _valueOffset = value; }
        }

        public string ValueText
        {
            get { return _valueText; }
            set { _valueText = value; }
        }
    }

    /// <summary>
    /// Public fields with no checks. Any values can be assigned after construction.
    /// </summary>
    public class NoteiCloudCmd
    {
        public int ServerId;
        public string StoreName;
        public bool biCloud;

        /// <summary>
        /// Defaults are ServerId 0, StoreName empty (not null), and biCloud true.
        /// </summary>
        public NoteiCloudCmd()
        {
            ServerId = 0;
            StoreName = string.Empty;
            biCloud = true;
        }
    }

    /// <summary>
    /// No constructor, so the ints start at 0 and name starts null.
    /// </summary>
    public class PrimaryKey
    {
        public int id;
        public string name;
        public int super;
        public int max;
    }
}

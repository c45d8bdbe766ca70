/*
 * Builds a read-only file entry from a path and a set of tagged values. The constructor parses the
 * length, entry type, link target and three timestamps once, and the properties only return the
 * stored fields. A missing or unparsable timestamp leaves its DateTime at the default. An entry
 * with no link target reports its own database path as the target.
 */
using System;
using System.Globalization;

namespace A
{
    internal class BlackberryPathFileSystemInfo : ABI
    {
        private string path;
        private string database_path;
        private string link_target;
        private long m_length;
        private DateTime createTime;
        private DateTime modifytime;
        private DateTime accessTime;
        private NJL dev_file_type;

        internal BlackberryPathFileSystemInfo(string databse_path, TQK tlv_info)
        {
            this.database_path = databse_path;
            // path is derived from the incoming text by RPK.I, while database_path keeps the text
            // exactly as given.
            path = RPK.I(databse_path);

            // Unlike the timestamps below, the length goes through long.Parse, so non-empty text
            // that is not an invariant-culture integer throws out of the constructor.
            string length = tlv_info.GB(VZF.I(172917), string.Empty);
            if (!string.IsNullOrEmpty(length))
            {
                m_length = long.Parse(length, CultureInfo.InvariantCulture);
            }
            // The type text is compared against four fixed strings, and two of them both yield
            // Directory; any other text leaves dev_file_type at the enum's default value.
            string fileType = tlv_info.GB(VZF.I(172932), string.Empty);
            if (!string.IsNullOrEmpty(fileType))
            {
                if (fileType == VZF.I(172947))
                {
                    dev_file_type = NJL.File;
                }
                else if (fileType == VZF.I(172962))
                {
                    dev_file_type = NJL.Directory;
                }
                else if (fileType == VZF.I(172977))
                {
                    dev_file_type = NJL.Link;
                    // Only a Link entry reads a target; for every other type link_target stays
                    // null until the fallback at the end of the constructor.
                    link_target = tlv_info.GB(VZF.I(173005), string.Empty);
                }
                else if (fileType == VZF.I(172992))
                {
                    dev_file_type = NJL.Directory;
                }
            }

            long timestamp;
            double epochTime;

            string createdDate = tlv_info.GB(VZF.I(173026), string.Empty);
            if (long.TryParse(createdDate, NumberStyles.Integer, CultureInfo.InvariantCulture, out timestamp))
            {
                // Dividing the long by the double 1e+09 keeps the fraction, so
                // 1,500,000,000,250,000,000 becomes 1,500,000,000.25 before YNK.AB turns it into a
                // DateTime.
                epochTime = timestamp / 1e+09;
                createTime = YNK.AB(epochTime);
            }

            string modifiedDate = tlv_info.GB(VZF.I(173051), string.Empty);
            if (long.TryParse(modifiedDate, NumberStyles.Integer, CultureInfo.InvariantCulture, out timestamp))
            {
                epochTime = timestamp / 1e+09;
                modifytime = YNK.AB(epochTime);
            }

            string accessDate = tlv_info.GB(VZF.I(173068), string.Empty);
            if (long.TryParse(accessDate, NumberStyles.Integer, CultureInfo.InvariantCulture, out timestamp))
            {
                epochTime = timestamp / 1e+09;
                accessTime = YNK.AB(epochTime);
            }

            // The fallback also covers a Link whose target value came back empty, so FB returns
            // the database path whenever no target was read.
            if (string.IsNullOrEmpty(link_target))
            {
                link_target = databse_path;
            }
        }

        public string I
        {
            get { return path; }
        }

        public string Z
        {
            get { return database_path; }
        }

        /// <summary>
        /// 文件长度
        /// </summary>
        public long AB
        {
            get { return m_length; }
        }

        /// <summary>
        /// Reports BBI.All for every entry regardless of its type.
        /// </summary>
        public BBI BB
        {
            get { return BBI.All; }
        }

        /// <summary>
        /// EB and GB both test for NJL.File, so a directory or a link reports false for both.
        /// </summary>
        public bool EB
        {
            get { return dev_file_type == NJL.File; }
        }

        /// <summary>
        /// 文件创建时间
        /// </summary>
        public DateTime CB
        {
            get { return createTime; }
        }

        /// <summary>
        /// 文件最后修改时间
        /// </summary>
        public DateTime DB
        {
            get { return modifytime; }
        }

        public string FB
        {
            get { return link_target; }
        }

        public bool GB
        {
            get { return dev_file_type == NJL.File; }
        }

        public NJL HB
        {
            get { return dev_file_type; }
        }
    }
}

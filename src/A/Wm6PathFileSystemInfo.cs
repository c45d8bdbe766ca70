/*
 * Adapts a GYE path record to the same ABI shape as the other file entries. It reads every value
 * through a PYE cast on each access instead of copying it.
 */
using System;

namespace A
{
    internal class Wm6PathFileSystemInfo : ABI
    {
        private GYE wm6_path_info;
        private bool _isDirectory;

        internal Wm6PathFileSystemInfo(GYE path_info, bool bDirectory)
        {
            wm6_path_info = path_info;
            _isDirectory = bDirectory;
        }

        public string I { get { return ((PYE)wm6_path_info).BE; } }

        public string Z { get { return ((PYE)wm6_path_info).SG; } }

        /// <summary>
        /// 文件长度
        /// </summary>
        public long AB { get { return ((PYE)wm6_path_info).GAB; } }

        public BBI BB { get { return BBI.All; } }

        /// <summary>
        /// EB is true only when the record's UI attribute equals QYE.Hidden, unlike the Blackberry
        /// entry, where EB tests for a file.
        /// </summary>
        public bool EB { get { return ((PYE)wm6_path_info).UI == QYE.Hidden; } }

        /// <summary>
        /// 文件创建时间
        /// </summary>
        public DateTime CB { get { return ((PYE)wm6_path_info).HZ; } }

        /// <summary>
        /// 文件最后修改时间
        /// </summary>
        public DateTime DB { get { return ((PYE)wm6_path_info).IZ; } }

        public string FB { get { return ((PYE)wm6_path_info).GZ; } }

        public bool GB { get { return ((PYE)wm6_path_info).KZ == NJL.File; } }

        public NJL HB { get { return ((PYE)wm6_path_info).KZ; } }
    }
}

/*
 * Holds one playlist record as exchanged with native code: 64-bit ids, 32-bit flags and counts,
 * and a name marshalled as a BSTR. The constructor zeroes every numeric field and sets the name to
 * an empty string rather than null.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM
{
    public struct MEDIA_PLAYLIST
    {

        /// <summary>
        /// C# requires a struct constructor to assign every field before it returns, which is why
        /// each field is set here, including ones that are simply zero.
        /// </summary>
        public MEDIA_PLAYLIST(int value)
        {
            pid = 0;
            parent_pid = 0;
            isMasterPlaylistflag = 0;
            listSortOrder = 0;
            podcastFlag = 0;
            groupFlag = 0; 
            timeStamp1 = 0;
            distinguished = 0;
            isUserFlag = 0;
            timeStamp2 = 0;
            itemCount = 0;
            playlistname = string.Empty;
            issmart = 0;
        }


        /// <summary>
        /// pid and parent_pid are 64-bit while the flags and counts below are 32-bit, and these
        /// sizes fix the layout that native code reads.
        /// </summary>
        public long pid;

        /// <summary>
        /// 父PID
        /// </summary>
        public long parent_pid;

        /// <summary>
        /// 播放列表标识全部 请标识为0x10。 如果播放列表是“音乐”或“音频播客”，请将其标识为0x1010。
        /// </summary>
        public Int32 isMasterPlaylistflag;

        /// <summary>
        /// 列表排序
        /// </summary>
        public Int32 listSortOrder;

        /// <summary>
        /// 是否播客列表标识
        /// </summary>
        public Int32 podcastFlag;

        public int groupFlag;


        public Int32 timeStamp1;

        /// <summary>
        /// 完成标识 
        /// </summary>
        public Int32 distinguished;
        /// <summary>
        /// 创建列表标识 如果是用户自己创建的播放列表 设置值为1
        /// </summary>
        public Int32 isUserFlag;

        public Int32 timeStamp2;

        /// <summary>
        /// 当前列表歌曲数量
        /// </summary>
        public Int32 itemCount;

        public Int32 issmart;

        /// <summary>
        /// 播列列表名
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string playlistname;
    }



}

/*
 * Declares shared types for exchanging data with an iOS device over a session: media-type and kind
 * enums, the session contract, date epoch tags, send-item and send-task contracts, and sync
 * direction, error and type enums. A send item is given a SessionBase, writes to an XmlWriter and
 * reads from an XmlReader. A send task is started on a SessionBase and reports through SyncResult,
 * ErrorText and the IAsyncResult members.
 */
using System;
using System.ComponentModel;

using ZALRELIN.Common;
using System.Xml;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public delegate void SendItemCancelHandler(Object sender, SendItemCancelEventArgs e);

    /// <summary>
    /// Values combine bits but carry no [Flags] attribute: VideoPodcast 0x6 equals Movie | Podcast
    /// and VideoiTunesU 0x200002 equals iTunesU | Movie, so a bit test for Podcast also matches
    /// VideoPodcast.
    /// </summary>
    public enum MediaDBType4x
    {
        All = 0x00000000,
        Music = 0x00000001,
        Movie = 0x00000002,
        Podcast = 0x00000004,
        VideoPodcast = 0x00000006,
        Audiobook = 0x00000008,
        iTunesU = 0x00200000,   // 2097152
        VideoiTunesU = 0x00200002,
        MusicVideo = 0x00000020,    // 32
        TVShow = 0x00000040,    // 64
        TVShowEx = 0x00000060,  // TVShow = 0x00000040, MusicVideo = 0x00000020
        VideoPodcastEx = 0x00002006,
        AudioRecoding = 0x00100000,
        Ringtones = 0x00004000,
    };

    /// <summary>
    /// Shares names with iPod.DistinguishedKind; Common, Podcast and iTunesU carry the same values
    /// in both enums.
    /// </summary>
    public enum DistinguishedKind
    {
        Common = 0,
        Podcast = 11,
        iTunesU = 34,
        RecentAdd = 204,
        RecentPlay = 203,
        Favorite = 201,
        Classic = 206,
    };

    // 与iOS通信的SESSION类
    public interface ISession : IDisposable
    {
        // 重建连接标识
        Boolean Connected { get; }

        // 开始与设备通信
        void Start();

        // 结束与设备的通信
        void Stop();

        // 向设备发送TAG数据
        Boolean Send(Byte[] buffer);

        // 从设备接收数据
        Boolean Receive(out Byte[] buffer);
    }

    public enum DateTimeVer
    {
        DateTime1970_8 = 0, // 1970-1-1, UTC8:00
        DateTime2001 = 1,   // 2001-1-1, UTC0:00
        DateTime2001_8 = 2, // 2001-1-1, UTC8:00
    }

    public interface ISendItem
    {
        SessionBase Session { get; set; }

        void BeginSend(SessionBase session, CancelEventArgs args);
        void Send(SessionBase session, XmlWriter writer);
        void Receive(SessionBase session, XmlReader reader);
    }

    public interface ISendTask : IAsyncTask, IAsyncResult
    {
        SyncResult SyncResult { get; }
        String ErrorText { get; }

        /// <summary>
        /// As a CancelEventHandler, a Sending subscriber can set Cancel on the event args.
        /// </summary>
        event CancelEventHandler Sending;
        event EventHandler Complete;

        void Start(SessionBase session);
    }

    public enum MobileSyncDirection
    {
        DeviceToComputer = 0,
        ComputerToDevice = 1,
    }

    // Send Error Code
    public enum MobileSyncError
    {
        /// <summary>
        /// Zero is success and every named failure is negative, so a result below zero marks any of
        /// these errors.
        /// </summary>
        SUCCESS = 0,
        INVALID_ARG = -1,
        PLIST_ERROR = -2,
        MUX_ERROR = -3,
        BAD_VERSION = -4,
        SYNC_REFUSED = -5,
        CANCELLED = -6,
        WRONG_DIRECTION = -7,
        NOT_READY = -8,
    }

    public enum SyncType
    {
        // 快速同步：请求手机上加载现有的媒体库，执行增量添加；在iTunes某些版本上，如果手机上加载的媒体库有与iTunes冲突的情况，及其他情况，手机会要求完全复位。
        Fast = 0,
        // 慢速同步：请求手机上加载加载一个空白的媒体库，执行完全添加
        Slow = 1,
        // 复位：请求手机上替换当前的媒体库，替换媒体库，手机会发送move指令来实现媒体转移
        Reset = 2,
    }
}

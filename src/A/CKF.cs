/*
 * Decides whether the local copy of the bookmark file must be fetched again from the device and,
 * if so, copies it with TNF. An existing file is reused only when the state is not Loading and
 * both its creation and last-write times are within ten minutes. The local path comes from
 * GetFilePath, which IKF also calls. Success means the file exists and holds at least 1024 bytes.
 */
using System;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Multimedia;


using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Protocols.Data;
using ZALRELIN.Device.IOS.DeviceLinks;

using ZALRELIN.Host;
using ZALRELIN.IO;
using ZALRELIN.Utilities;

namespace A
{
    /// <summary>
    /// 书签库复制命令。
    /// </summary>
    internal class CKF : ITK
    {
        private XJF book;
        private string file;
        private YGK state;
        public CKF(XJF book, YGK syncState, SyncCompletedHandler completed, object pra)
            : base(completed, pra)
        {
            this.book = book;
            this.state = syncState;
        }


        protected override bool I(object pra)
        {
            bool copy = false;

            // 缓存文件路径。
            XYE connect = this.book.PS.VC;
            this.file = GetFilePath(connect);

            FileInfo syncFile = new FileInfo(this.file);
            // A Loading state forces a copy even when a recent file exists.
            if (syncFile.Exists && this.state != YGK.Loading)
            {
                // Either age over ten minutes triggers a copy. Example: a file created 5 minutes
                // ago but last written 12 minutes ago gives 12 > 10, so it is copied again.
                TimeSpan allowDif = TimeSpan.FromMinutes(10);
                DateTime now = DateTime.Now;
                // 检测最新更改时间。
                copy = (
                    (now - syncFile.CreationTime) > allowDif
                    || (now - syncFile.LastWriteTime) > allowDif);
            }
            else
            {
                copy = true;
            }

            if (copy)
            {
                // The source is built from HVF.I and connect.I only, without the
                // Data/Shared/Bookmarks.plist parts that GetFilePath adds.
                string source = ZOK.I(HVF.I, connect.I);

                // 复制文件。
                TNF fileCopy = new TNF(this.book.PS,
                    AMDeviceResKey.BookmarkSyncType, source,
                    null, WZF.I);

                bool ready = this.UE(fileCopy, 1d);

                // FileInfo caches Exists and Length. Without Refresh, the check below would still
                // see the file as it was before the copy.
                syncFile.Refresh();
            }

            // A file smaller than 1024 bytes counts as a failure even if it exists.
            return syncFile.Exists && syncFile.Length >= 1024;
        }

        /// <summary>
        /// 获取书签文件路径。
        /// </summary>
        /// <param name="connect"></param>
        /// <returns></returns>
        public static string GetFilePath(XYE connect)
        {
            // Three ZOK.I calls add Data, Shared and Bookmarks.plist in that order to the base
            // built from HVF.I and connect.I.
            string file = ZOK.I(HVF.I, connect.I, "Data");
            string file2 = ZOK.I(file, "Shared");
            string file3 = ZOK.I(file2, "Bookmarks.plist");
            return file3;
        }

        public XJF Book
        {
            get { return this.book; }
        }

        public string FilePath
        {
            get { return this.file; }
        }
    }
}

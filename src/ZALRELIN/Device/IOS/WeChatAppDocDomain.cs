/*
 * Represents one app document domain on the device, with a fixed app id and name stored in its
 * record and a list of its files. Paths come from DomainName and are cached: SandBoxName falls
 * back to the domain name, RootPath joins the device sandbox root with it, and LocalPath builds a
 * folder under the temp path keyed by device UDID. Because each value is cached on first read,
 * DomainName has to be set before any of them is read. Save defers to the owner's delayed commit.
 */
using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.WeChat;

namespace ZALRELIN.Device.IOS
{
    internal class WeChatAppDocDomain : DataItem<BaseAppDocRecord>,
                                          IAppDocumentDomain
    {
        #region property

        string domain;
        WeChatManager owner;
        AppDocumentDomainFileList appFileList;
        string localPath;
        private static readonly string WeChatAppName = "WeChat";
        private static readonly string WeChatAppId = "com.tencent.xin";
        /// <summary>
        /// Device directory holding the app sandbox containers; RootPath appends the sandbox name
        /// to it.
        /// </summary>
        private static readonly string appsSandboxPath = "/var/mobile/Containers/Data/Application/";
        /// <summary>
        /// Folder name under the per-device temp path where local copies of these domains are kept.
        /// </summary>
        private static readonly string AppDocuments = "WeChat";
        #endregion
        public WeChatAppDocDomain(WeChatManager owner)
        {
            this.owner = owner;
            // The file list gets this domain as owner so its files can resolve their paths against
            // it.
            appFileList = new AppDocumentDomainFileList(this);
            Record.appid = WeChatAppId;
            Record.appname = WeChatAppName;
        }
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);
            Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }
        /// <summary>
        /// Thumbnails are not provided; both thumbnail methods return null rather than throwing.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed,
                                       object userState)
        {
            return null;
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #region Implements of IAddFileDomain

        #region IAppDocumentDomain implementation

        public WeChatManager Owner
        {
            get
            {
                return owner;
            }
        }
        public string DomainName
        {
            get
            {
                return domain;
            }
            set
            {
                domain = value;
            }
        }

        public string LocalPath
        {
            get
            {
                // Example: temp path T, UDID U and sandbox name D give T/U/, then the AppDocuments
                // folder, then D. A value set through the setter is kept instead.
                if (String.IsNullOrEmpty(localPath))
                {
                    localPath = PathUtils.Combine(IOSConfig.LocalTempPath, owner.Device.DeviceInfo.UDID, AppDocuments, SandBoxName);
                }
                return localPath;
            }
            set
            {
                localPath = value;
            }
        }

        public string AppId
        {
            get
            {
                return Record.appid;
            }
        }

        public string AppName
        {
            get
            {
                return Record.appname;
            }
        }

        public string SandBoxName
        {
            get
            {
                // Falls back to DomainName on first read and stores it in the record, so later
                // changes to DomainName do not change it.
                if (String.IsNullOrEmpty(Record.sandboxName))
                {
                    Record.sandboxName = DomainName;
                }
                return Record.sandboxName;
            }
        }
        public string RootPath
        {
            get
            {
                if (String.IsNullOrEmpty(Record.rootpath))
                {
                    // UnixPath is used because this is a device path; for sandbox name D the
                    // result is the sandbox root followed by D, cached in the record.
                    Record.rootpath = UnixPath.Combine(appsSandboxPath, SandBoxName);
                }
                return Record.rootpath;
            }
        }
        #endregion
        /// <summary>
        /// Explicit interface implementation returning the same list as the typed Documents
        /// property.
        /// </summary>
        IAppDocumentFileList IAppDocumentItem.Documents
        {
            get
            {
                return appFileList;
            }
        }

        public AppDocumentDomainFileList Documents
        {
            get
            {
                return appFileList;
            }
        }
        #endregion
    }

}

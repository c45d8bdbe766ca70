/*
 * Describes one app's document sandbox on an iOS device and owns the list of its files. The record
 * stores the app id, app name, sandbox name and sandbox root. The root is built by joining the
 * fixed application container path with the sandbox name. Thumbnails come from the installed app
 * that has the same id in the device's app manager. LocalPath gives the folder on this computer,
 * separate per device and per sandbox, that the app's files map into.
 */
using System.Drawing;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class AppDocumentItem: DataItem<BaseAppDocRecord>, IAppDocumentItem
    {
        private AppDocumentManager owner;
        private AppDocumentFileList docs;
        private string localPath;

        static readonly string appsSandboxPath = "/var/mobile/Containers/Data/Application/";
        static readonly string AppDocuments = "AppDocuments";

        public AppDocumentItem(AppDocumentManager owner, string appId, string appName, string sandboxName)
        {
            this.owner = owner;
            this.docs = new AppDocumentFileList(this);
            
            Record.appid = appId;
            Record.appname = appName;
            Record.sandboxName = sandboxName;
            // For sandbox name ABC the root becomes /var/mobile/Containers/Data/Application/ABC.
            Record.rootpath = System.IO.UnixPath.Combine(appsSandboxPath,sandboxName);
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // When no installed app has this id, null is returned instead of a task, so callers
            // must check for it.
            IDeviceAppItem da = owner.Device.AppManager.Applications.Find(this.AppId);
            if (da != null)
            {
                return da.GetThumbnail(storage, resolution, completed, userState);
            }
            return null;
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            IDeviceAppItem da = owner.Device.AppManager.Applications.Find(this.AppId);
            if (da != null)
            {
                return da.SetThumbnail(source, completed, userState);
            }
            return null;
        }

        #region IAppDocumentItem Members

        public AppDocumentManager Owner
        {
            get { return owner; }
        }

        public string AppId
        { 
            get { return Record.appid;  }
        }

        public string AppName
        {
            get { return Record.appname; }
        }

        public string SandBoxName
        {
            get { return Record.sandboxName; }
        }

        public string RootPath
        {
            get { return Record.rootpath; }
        }

        IAppDocumentFileList IAppDocumentItem.Documents
        {
            get { return docs; }
        }

        internal FileManager2 FileManager
        {
            get { return owner.Device.FileManager; }
        }

        public AppDocumentFileList Documents
        {
            get { return docs; }
        }

        internal string LocalPath
        {
            get
            {
                if (string.IsNullOrEmpty(localPath))
                {
                    // Built once from the temporary folder, the device UDID, the AppDocuments
                    // folder and the sandbox name, which keeps the files of different devices and
                    // apps apart.
                    localPath = System.IO.PathUtils.Combine(IOSConfig.LocalTempPath
                        , owner.Device.DeviceInfo.UDID, AppDocuments, this.SandBoxName);
                }
                return localPath;
            }
        }

        #endregion

    }
}

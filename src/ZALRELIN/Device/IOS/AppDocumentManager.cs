/*
 * Gives access to an iOS device's app document list and the read-only file capabilities that go
 * with it. It owns the list and marks it dirty on request. It reports which file extensions and
 * media types are accepted, and setters can change both. CheckLoad follows the same rule as the
 * alarm manager: viewing needs no check, and every other purpose starts a backup check task on the
 * device.
 */
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class AppDocumentManager : IAppDocumentManager
    {
        private IOSDevice device;
        private AppDocumentList documents;
        /// <summary>
        /// Extensions are written without a leading dot, the same form AppDocumentFile stores as
        /// its extension.
        /// </summary>
        private string[] supportFileExtensions = new string[] { "txt", "pdf", "doc", "docx", "xls", "xlsx", "ppt", "pptx",
            "vsd", "vsdx", "numbers", "pages", "key", "zip", "heic", 
            "jpg", "jpeg", "gif", "png", "bmp", "wbmp", "tif", "tiff", "mov", "mp4", "m4v", "3gp", "heic", "heif", "cr2", "nef", "arw" };
        /// <summary>
        /// A flag set, so a media type counts as supported when its flag is present.
        /// </summary>
        private MediaType supportMediaTypes = 
            MediaType.Document | MediaType.Picture | MediaType.Video;

        public AppDocumentManager(IOSDevice device)
        {
            this.device = device;
            this.documents = new AppDocumentList(this);
        }

        public void MarkDirted()
        {
            // After this, the list stays Dirty until a later load sets it to Normal or Failed.
            documents.SyncState = SyncState.Dirty;
        }

        #region IAppDocumentManager Members

        public IOSDevice Device
        {
            get { return device; }
        }

        IAppDocumentList IAppDocumentManager.Apps
        {
            get { return documents; }
        }

        public AppDocumentList Apps
        {
            get { return documents; }
        }

        #endregion


        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareLoad.ToView:
                    // Viewing needs no check, so the caller gets null instead of a task.
                    return null;
                default:
                    IOSBackupCheckLoadTask task = new IOSBackupCheckLoadTask(device, completed, userState);
                    task.Start();
                    return task;
            }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
            set
            {
                supportFileExtensions = value;
            }
        }

        public MediaType SupportMediaTypes
        {
            get
            {
                return supportMediaTypes;
            }

            set
            {
                supportMediaTypes = value;
            }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                // No encoding parameters are offered.
                return null;
            }
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                // Reported as read-only, which matches the NotSupportedException that saving
                // documents and files throws.
                return MediaCapacitability.ReadOnly;
            }
        }

        public MobileResLoadWays LoadWays
        {
            get
            {
                return MobileResLoadWays.Recovery;
            }
        }
    }
}

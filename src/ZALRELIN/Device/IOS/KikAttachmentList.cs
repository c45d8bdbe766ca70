/*
 * Holds the attachments of one Kik message and produces their load and save tasks. New attachments
 * are bound to the owning message when they are created. Saving gathers one task per changed
 * attachment into a single composite task, and that task is queued on the manager for delayed
 * commit. Whether delayed commit is advertised depends on the owner's device. Lookups walk the
 * list in order and return the first match.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using System.Collections.Generic;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Kik;

    internal class KikAttachmentList : BaseAttachmentList<KikAttachment, IKikAttachment>, IKikAttachmentList
    {
        private KikMsgItem owner;

        public KikAttachmentList(KikMsgItem owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Adds an attachment with the specified title, file name, MIME type and media type.
        /// </summary>
        /// <param name="title">The title of the attachment.</param>
        /// <param name="fileName">The name of the attachment.</param>
        /// <param name="mimeType">The MIME encoding type of the content.</param>
        /// <param name="mediaType">The media type of the attachment.</param>
        public IAttachment Add(String title, String fileName, String mimeType, MediaType mediaType)
        {
            // The new attachment gets this list's owning message, so its own Save can reach the
            // manager.
            var result = new KikAttachment(this.owner, title, fileName, mimeType, mediaType);

            this.Add(result);

            return result;
        }

        public override AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, Object userState)
        {
            return new LoadKikAttachmentListTask(this, loadWay, completed, userState);
        }

        public override AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCallback, Object userState)
        {
            // The composite carries the caller's overall callback, while each attachment's task
            // gets itemCallback.
            MultiAsyncTask result = new MultiAsyncTask(allCompleted, userState);

            // Only changed attachments from GetChanges are included. If nothing changed, the
            // composite is empty but is still queued.
            foreach (KikAttachment item in this.GetChanges())
            {
                result.Add(item.GetSaveTask(itemCallback, userState));
            }

            // The task is queued on the manager here, and the same task is also returned to the
            // caller.
            this.owner.Thread.Owner.AddTaskDelayCommit(result);

            return result;
        }

        /// <summary>
        /// Matches file names case-insensitively and returns the first match. Entries with a null
        /// FileName are skipped. A null or unmatched filename gives null, because string.Equals
        /// returns false for null.
        /// </summary>
        public IKikAttachment Find(string filename)
        {
            foreach (var item in this)
            {
                if (item.FileName != null && item.FileName.Equals(filename, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        public KikMsgItem Owner
        {
            get { return this.owner; }
        }

        public override MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Auto | MobileSyncMethods.Manual; }
        }

        public override MobileSyncSupports SyncSupports
        {
            get
            {
                // DelayCommit is added only when this list has an owner and the device reports
                // SupportAirTraffic. In every other case only Async is reported.
                return (owner != null && owner.Thread.Owner.Device.BaseDevice.Info.SupportAirTraffic) ?
                    (MobileSyncSupports.Async | MobileSyncSupports.DelayCommit) : MobileSyncSupports.Async;
            }
        }

        /// <summary>
        /// The argument is typed object, so it cannot bind to the file-name Find(string) above. It
        /// resolves to another Find overload that takes an object id.
        /// </summary>
        IAttachment IAttachmentList.Find(Object id)
        {
            return this.Find(id);
        }

        bool IMobileList<IAttachment>.Remove(IAttachment item)
        {
            return this.Remove(item);
        }

        IAttachment IMobileList<IAttachment>.this[int index]
        {
            get { return this[index]; }
        }
    }
}

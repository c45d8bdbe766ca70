/*
 * Represents one attachment of an SMS or MMS message and keeps its fields in an
 * IOSAttachmentRecord reached through Record. Attachment objects are created by AttachmentList.Add
 * or from loaded records, and each one keeps the SmsItem that owns it. The device and the SMS
 * manager are reached through that item. Save wraps a SaveAttachmentTask in the manager's
 * delayed-commit queue, while GetSaveTask returns the same task unqueued so AttachmentList can
 * batch it. LocalPath works out the attachment's local, preview and thumbnail paths on first read.
 * GetThumbnailImage mirrors the preview when the record's needFlipPreview flag is set.
 */
#region Using directives
using System;
using System.Drawing;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.SMS;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;
#endregion

namespace ZALRELIN.Device.IOS
{
    class Attachment :
        BaseLocalAttachment<IOSAttachmentRecord>, IBaseIOSAttachment, IAttachment, IRWIntIdKeyDataItem
    {
        SmsItem smsItem;

        /// <summary>
        /// Upload that a finished, uncancelled save blocks on in OnSaveCompleted; OnPutCompleted
        /// sets it back to null.
        /// </summary>
        IAsyncTask uploadTask;

        public Attachment(SmsItem smsItem)
        {
            this.smsItem = smsItem;
        }

        public Attachment(SmsItem smsItem, string title, string fileName, string mimeType, MediaType mediaType)
            : this(smsItem)
        {
            // The record is filled from the given metadata rather than from a file on disk.
            Record.From(title, fileName, mimeType, mediaType);
        }

        public Attachment(SmsItem smsItem, string filePath)
            : this(smsItem)
        {
            Record.From(filePath);
        }

        /// <summary>
        /// Chains to base(newRecord) instead of this(smsItem), so it has to store smsItem itself.
        /// </summary>
        public Attachment(SmsItem smsItem, IOSAttachmentRecord newRecord)
            : base(newRecord)
        {
            this.smsItem = smsItem;
            // On devices whose OS major version is 8 or higher (for example 8.1), the loaded flag
            // is cleared so previews are shown unmirrored. With a null smsItem the flag is left as
            // loaded.
            if (this.smsItem != null && this.smsItem.Thread.Owner.Device.DeviceInfo.OSVersionCode.Major >= 8)
            {
                newRecord.needFlipPreview = false;
            }
        }

        #region IMobileAssignable members
        public override void Assign(object src)
        {
            // Base fields are copied first, so the iOS-specific values below are applied over
            // them.
            base.Assign(src);

            IIOSAttachment attachment = src as IIOSAttachment;
            // An empty or null UID in the source leaves the existing guid in place. Uti, by
            // contrast, is copied even when null.
            if (attachment != null && !string.IsNullOrEmpty(attachment.UID))
            {
                Record.guid = attachment.UID;
            }

            IIOSAttachment2 attachment2 = src as IIOSAttachment2;
            if (attachment2 != null)
            {
                Record.uti = attachment2.Uti;
            }
        }
        #endregion

        #region DataItem implement

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);

            // The task is queued for delayed commit on the owning SMS manager, not started here.
            // Callers keep the returned task to track it.
            smsItem.Thread.Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            // Delegate combination puts OnSaveCompleted first in the invocation list, so any
            // pending upload is waited on before the caller's handler runs. A null completed
            // leaves only OnSaveCompleted.
            return new SaveAttachmentTask(this, OnSaveCompleted +  completed, userState);
        }

        void OnPutCompleted(object sender, SyncCompletedEventArgs e)
        {
            uploadTask = null;
        }

        void OnSaveCompleted(Object sender, SyncItemCompletedEventArgs e)
        {
            if (!e.Cancelled && uploadTask != null)
            {
                uploadTask.WaitDone();
            }
        }
        #endregion

        public override Image GetThumbnailImage(Size resolution)
        {
            Image img = base.GetThumbnailImage(resolution);
            if (img != null && Record.needFlipPreview)
            {
                img.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }
            return img;
        }

        #region Properties
        #region Override Members
        /// <summary>
        /// The path is computed only while Record.localpath is empty, so later reads return the
        /// stored value. This requires smsItem to be non-null.
        /// </summary>
        public override string LocalPath
        {
            get
            {
                if (string.IsNullOrEmpty(Record.localpath))
                {
                    string fname = Record.fileName;
                    if (string.IsNullOrEmpty(fname))
                    {
                        // A missing file name is replaced by an uppercase GUID and written back,
                        // so repeated reads reuse the same name.
                        fname = System.Guid.NewGuid().ToString().ToUpper();
                        Record.fileName = fname;
                    }
                    AMDevice ios = smsItem.Thread.Owner.Device.BaseDevice;
                    string newPath;
                    // Madrid messages, and every message on product version 6 or later, use the
                    // SMS attachment layout; otherwise the MMS layout is used and receives this
                    // attachment too. Both calls write the preview and thumbnail paths straight
                    // into the record.
                    if (smsItem.SmsType == SmsType.Madrid ||
                        smsItem.Thread.Owner.Device.BaseDevice.Info.ProductVersion.Major >= 6)
                    {
                        LocalPath = SMSUtils.GetSmsAttachmentPath(ios, smsItem, fname, out newPath, out Record.previewPath, out Record.localthumb);
                    }
                    else
                    {
                        LocalPath = SMSUtils.GetMMSAttachmentPath(ios, smsItem, this, fname, out newPath,  out Record.previewPath, out Record.localthumb);
                    }
                    Path = newPath;
                }
                return base.LocalPath;
            }
        }
        #endregion

        #region IBaseAttachment3 members
        public SmsItem SmsItem
        {
            get
            {
                return smsItem;
            }
        }

        public String Uti
        {
            get
            {
                return Record.uti;
            }
            set
            {
                Record.uti = value;
            }
        }

        #endregion

        #region IBaseAttachment2 members
        public int Index
        {
            get
            {
                // The position is taken from the owning message's list, so it changes as
                // attachments are added or removed.
                return smsItem.Attachments.IndexOf(this);
            }
        }

        /// <summary>
        /// UID and Guid read and write the same record field.
        /// </summary>
        public string UID
        {
            get
            {
                return this.Record.guid;
            }
            set
            {
                this.Record.guid = value;
            }
        }

        public string Guid
        {
            get
            {
                return this.Record.guid;
            }
            set
            {
                this.Record.guid = value;
            }
        }

        public int Id
        {
            get
            {
                return this.Record.id;
            }
            set
            {
                this.Record.id = value;
            }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.id; }
        }
        #endregion

        #region IBaseIOSAttachment members

        IBaseIOSSmsItem IBaseIOSAttachment.SmsItem
        {
            get { return smsItem; }
        }

        /// <summary>
        /// Set-only interface route into the base Path setter.
        /// </summary>
        string IBaseIOSAttachment.Path
        {
            set
            {
                base.Path = value;
            }
        }
        #endregion

        #endregion
    }
}

/*
 * Resolves an item held under a note (IOF) to a local file path and works with that path. PathInfo
 * builds the path once from device data reached through the owning note and caches it. Open, the
 * options-based GetSyncOperation and both GetThumbnail overloads each wrap that path in a new BUB
 * and forward their arguments to it. The item-based GetSyncOperation instead builds a
 * NoteAttachmentSyncItemOperation and passes it to the owning note's IGB.OHB before returning it.
 */
using System;
using ZALRELIN.Device.Utils;
using ZALRELIN.Device.Protocols;
using ZALRELIN.Device.IOS;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device
{
    internal class NoteAttachment : VUB<SUB>, BCI
    {
        private IOF album;

        private string filePath;

        public NoteAttachment(IOF album, string name)
            :  base(name)
        {
            this.album = album;

            ((WUB)BT).I = new Random(Guid.NewGuid().GetHashCode()).Next();
        }

        internal NoteAttachment(IOF album, SUB descriptor)
            :  base(descriptor)
        {
            this.album = album;
        }

        public AGK GetSyncOperation(SyncItemCompletedHandler completedHandler, object userData)
        {
            ITK syncOperation = GetInnerSyncOperation(completedHandler, userData);
            album.IGB.OHB(syncOperation);
            return syncOperation;
        }

        internal ITK GetInnerSyncOperation(SyncItemCompletedHandler completedHandler, object userData)
        {
            return new NoteAttachmentSyncItemOperation(this, completedHandler, userData);
        }

        public Stream Open(ZIL option, FileOptions fileOptions)
        {
            return new BUB(PathInfo).I(option, fileOptions);
        }

        public AGK GetSyncOperation(UJL options, SyncCompletedHandler completedHander, object tag)
        {
            return new BUB(PathInfo).I(options, completedHander, tag);
        }

        public AGK GetThumbnail(YIL filePath,
                            SyncCompletedHandler completedHander, object tag)
        {
            return new BUB(PathInfo).I(filePath, completedHander, tag);
        }

        public AGK GetThumbnail(YIL filePath, System.Drawing.Size size,
                        SyncCompletedHandler completedHander, object tag)
        {
            return new BUB(PathInfo).I(filePath, size, completedHander, tag);
        }

        public AGK Retrieve(UJL options,
                                        SyncCompletedHandler completedHander, object tag)
        {
            // Retrieval is not offered for this item, so any call throws NotSupportedException.
            throw new System.NotSupportedException();
        }

        public string PathInfo
        {
            get
            {
                // The path is computed on the first read and then cached, so a later change to LB
                // does not change it. Example: if LB is MNF.BB followed by "a/b", the prefix is
                // dropped and "a/b" becomes the last segment.
                if (String.IsNullOrEmpty(filePath))
                {
                    string name = LB;
                    string rootPath = name;
                    if (name.StartsWith(MNF.BB))
                    {
                        rootPath = name.Substring(MNF.BB.Length);
                    }
                    // Joins HVF.I, the device value album.IGB.PS.VC.I, two fixed VZF strings and
                    // the root path. NotesDatabaseDownloadOperation.GetDatabaseFilePath uses the
                    // same two VZF string ids.
                    filePath = ZOK.Z(HVF.I,
                         album.IGB.PS.VC.I, VZF.I(5221), VZF.I(20963), rootPath);
                }
                return filePath;
            }
        }
    }
}

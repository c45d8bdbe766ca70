/*
 * Pushes media changes to the device through the AirTraffSyncTask protocol. OnWork repairs the
 * database, builds an operations plist from the transaction tasks and runs DoSync. It then runs a
 * second DoSync with delete operations when there are any. DoSync writes the plist and its
 * signature under a fresh revision number, then answers asset manifests from the device. It
 * uploads matching LibraryUploadTask entries and reports the rest as errors. Cancellation of the
 * sync or of this task cascades to the transaction tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols {
    class LibrarySyncTask : AirTraffSyncTask {
        /// <summary>
        /// Shared with LibraryUploadTask, whose temporary upload paths sit in this directory.
        /// </summary>
        internal const string MEDIA_UPLOAD_DIR = "/Airlock/Media/";

        const string SyncPlistDir = "/iTunes_Control/Sync/Media";
        /// <summary>
        /// The revision is zero-padded to eight digits, so revision 3 gives
        /// /iTunes_Control/Sync/Media/Sync_00000003.plist; the .cig file with the same number holds
        /// the plist's signature.
        /// </summary>
        const string UPLOAD_SYNCPLIST = SyncPlistDir + @"/Sync_{0:D8}.plist";
        const string UPLOAD_SYNCCIG = SyncPlistDir + @"/Sync_{0:D8}.plist.cig";

        public LibrarySyncTask(AMDevice device, IList<TransactionTask> tasks, SyncCompletedHandler completed, object userState)
            : base(device, tasks, AirSyncDataClass.Media, completed, userState) {
        }

        public LibrarySyncTask(AMDevice device, IList<TransactionTask> tasks)
            : this(device, tasks, null, null) {
        }

        protected override bool OnWork(object workUserState) {
            bool result = false;
            // Progress total; each phase below advances it with IncStep.
            StepCount = 7;

            if (AutoRepairDB()) {
                IncStep();

                int c;
                NSDictionary plist = GetSyncPlist(out c);
                // The first pass runs even with an empty operations list. When delete operations
                // exist, the delete pass's result replaces the first pass's result.
                if (c >= 0) {
                    result = DoSync(plist, this.tasks);

                    plist = GetDeleteSyncPlist(out c);
                    if (c > 0) {
                        result = DoSync(plist, null);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Database repair and the sync request come first, and the sync-allowed and sync-finished
        /// responders start before any file is written. The finally waits for the allowed responder
        /// before cancelling both. With tasks null nothing is uploaded, and every manifest asset is
        /// reported as an error.
        /// </summary>
        private bool DoSync(NSDictionary syncplist, ICollection<TransactionTask> tasks) {
            bool bRet = false;

            IncStep();

            int nAssetsSent = 0;
            if (AutoRepairDB() && SendSyncRequest()) {
                IAsyncTask preventPowerAssertTask, syncAllowTask;
                syncAllowTask = SyncAllowedResponse();
                preventPowerAssertTask = SyncFinishedResponse(this.OnSyncFinished, null);

                try {
                    IncStep();

                    if (!fileSystem.DirectoryExists(SyncPlistDir)) {
                        fileSystem.CreateDirectory(SyncPlistDir);
                    }
                    string plistName = string.Empty;
                    syncRevision = 1;
                    // Picks the first unused revision starting at 1; for example, if
                    // Sync_00000001.plist and Sync_00000002.plist exist, revision 3 is used. The
                    // search stops at one million or on cancel.
                    while (syncRevision < 1000000 && !IsCancelled) {
                        plistName = string.Format(CultureInfo.InvariantCulture.NumberFormat, UPLOAD_SYNCPLIST, syncRevision);
                        if (!fileSystem.FileExists(plistName)) {
                            break;
                        } else {
                            ++syncRevision;
                        }
                    }

                    ((NSDictionary)syncplist)["revision"] = syncRevision;
                    if (!IsCancelled && !string.IsNullOrEmpty(plistName)) {
                        byte[] plist = syncplist.ToPlist();
                        byte[] hash = AirTraff.CalcHashCig(plist);

                        SendPlist(fileSystem, plistName, plist);
                        // No signature file is written when the hash comes back null.
                        if (hash != null) {
                            string sigName = string.Format(CultureInfo.InvariantCulture.NumberFormat, UPLOAD_SYNCCIG, syncRevision);
                            SendPlist(fileSystem, sigName, hash);
                        }
                        if (Loger.Contain(LogLevel.Debug)) {
                            Loger.WriteLine("SendMetadataSync = " + ((NSDictionary)syncplist).ToString(), LogLevel.Debug);
                        }
                    }

                    IncStep();

                    if (!IsCancelled) {
                        SendPowerAssertion();

                        // Only LibraryUploadTask entries can answer asset requests; other
                        // transaction types are ignored here.
                        List<LibraryUploadTask> uploadTasks = new List<LibraryUploadTask>(); // 要上传的数据
                        if (tasks != null) {
                            foreach (TransactionTask m in tasks) {
                                LibraryUploadTask upload = m as LibraryUploadTask;
                                if (upload != null) {
                                    uploadTasks.Add(upload);
                                }
                            }
                        }

                        if (SendMetadataSyncFinished()) {
                            IncStep();
                            // Each manifest from the device triggers uploads for its assets until
                            // the waiter reports completion or the task cannot continue. The
                            // return value comes from SyncFinished, not from the upload count.
                            while (CanContinue && !base.assetWaiter.SyncCompleted) {
                                NSDictionary assetManifest = assetWaiter.WaitOneAssetManifest();
                                if (assetManifest != null) {
                                    nAssetsSent += SendAssets(uploadTasks, assetManifest);
                                }
                            } // while (CanContinue && !assetWaiter.SyncCompleted)

                            bRet = assetWaiter.SyncFinished;
                        } else {
                            IncStep();
                        }
                    }
                }
                catch (Exception ex) {
                    Loger.Write("SendMetadata Error", ex);
                    Error = ex;
                    ErrorText = ex.Message;

                    // An exception is recorded in Error and ErrorText and reported to the device
                    // as a sync failure with code 2.
                    SendSyncFailed(2);
                }
                finally {
                    if (IsCancelled) {
                        SendSyncFailed(2);
                    }
                    IncStep();

                    WaitTaskDone(syncAllowTask);
                    syncAllowTask.Cancel();
                    preventPowerAssertTask.Cancel();
                }
            }
            return bRet;
        }

        /// <summary>
        /// A cancelled result from the device marks this task failed and cancels each transaction
        /// task not yet completed.
        /// </summary>
        private void OnSyncFinished(object sender, SyncCompletedEventArgs e) {
            if (e.Result == SyncResult.Cancelled) {
                this.IsSuccess = false;
                foreach (TransactionTask t in this.tasks) {
                    if (!t.IsCompleted) {
                        t.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling this task cancels every transaction task, completed or not.
        /// </summary>
        protected override void OnCanceling(EventArgs e) {
            foreach (TransactionTask t in this.tasks) {
                t.Cancel();
            }
        }

        /// <summary>
        /// Matches upload tasks to manifest entries by SyncId and uploads each match. Afterwards
        /// every manifest entry still not marked as sent gets a file error with code -1. Returns
        /// the number of successful uploads; for example, three matched tasks with one failed
        /// upload return 2.
        /// </summary>
        private int SendAssets(ICollection<LibraryUploadTask> uploadTasks, NSDictionary assetManifest) {
            int nCount = 0;

            Dictionary<string, MediaAssetPart> assets = ParseMediaAssetManifest(assetManifest);
            if (uploadTasks != null && uploadTasks.Count > 0) {
                if (!fileSystem.DirectoryExists(MEDIA_UPLOAD_DIR)) {
                    fileSystem.CreateDirectory(MEDIA_UPLOAD_DIR);
                }
                foreach (LibraryUploadTask t in uploadTasks) {
                    if (IsCancelled) {
                        break;
                    }
                    MediaAssetPart item;
                    if (!t.IsCancelled && assets.TryGetValue(t.SyncId, out item)) {
                        if (UploadAsset(t, item)) {
                            ++nCount;
                        }
                    }
                }
            }

            foreach (KeyValuePair<string, MediaAssetPart> i in assets) {
                if (IsCancelled) {
                    break;
                }
                if (!i.Value.sended) { // 未发送的项则需要发送报错项目
                    SendFileError(i.Key, i.Value.dataClass, -1);
                    continue;
                }
            }
            return nCount;
        }

        /// <summary>
        /// The file goes to the task's temp path first, then SendAssetCompleted gives the device
        /// the asset's destination path. The entry is marked sent even on failure, since the error
        /// was already reported here, so SendAssets does not report it again.
        /// </summary>
        private bool UploadAsset(LibraryUploadTask uploadTask, MediaAssetPart item) {
            bool bRet = false;

            bRet = uploadTask.Upload(device, OnUploadProgressChanged);
            if (bRet) {
                Loger.WriteFormat(LogLevel.Debug, "UploadAsset({0}, {1})", item.assetID, uploadTask.DestPath);
                bRet = SendAssetCompleted(item.assetID, item.dataClass, uploadTask.DestPath);
            } else {
                SendFileError(item.assetID, item.dataClass, -1);
            }

            uploadTask.FireCompleted(bRet);
            item.sended = true;
            return bRet;
        }

        /// <summary>
        /// The operations array is attached before it is filled, so GetOperations fills it in
        /// place; DoSync later overwrites the revision.
        /// </summary>
        private NSDictionary GetSyncPlist(out int operatorsCount) {
            NSDictionary plist = new NSDictionary();
            NSArray operations = new NSArray();
            plist.Add("operations", operations);
            plist.Add("revision", syncRevision);
            plist.Add("timestamp", DateTime.Now);
            GetOperations(operations);

            operatorsCount = operations.Count;
            return plist;
        }

        /// <summary>
        /// Add-or-modify entries use each upload task's cached insert operation. Delete entries
        /// need a class name and become delete_&lt;class&gt; with the item id as pid. Cancelled
        /// tasks and non-upload additions are skipped.
        /// </summary>
        private void GetOperations(NSArray operations) {
            foreach (TransactionTask trans in tasks) {
                if (trans.IsCancelled) {
                    continue;
                }
                if (trans.Action == SyncItemAction.AddOrModify) {
                    if (!(trans is LibraryUploadTask)) {
                        continue;
                    }
                    LibraryUploadTask uploadTask = (LibraryUploadTask)trans;
                    NSDictionary o = uploadTask.AddMediaOperation;
                    if (o != null)
                        operations.Add(o);
                } else if (trans.Action == SyncItemAction.Delete) {
                    if (string.IsNullOrEmpty(trans.ItemClassName)) {
                        continue;
                    }
                    NSDictionary o = new NSDictionary();
                    operations.Add(o);
                    o.Add("operation", string.Format("delete_{0}", trans.ItemClassName));
                    o.Add("pid", (long)trans.ItemId);
                }
            }
        }

        //delete operation
        private NSDictionary GetDeleteSyncPlist(out int operatorsCount) {
            NSDictionary plist = new NSDictionary();
            NSArray operations = new NSArray();
            plist.Add("operations", operations);
            plist.Add("revision", syncRevision);
            plist.Add("timestamp", DateTime.Now);
            GetDelOperations(operations);

            operatorsCount = operations.Count;
            return plist;
        }

        /// <summary>
        /// Emits a delete_&lt;class&gt; entry for every non-cancelled upload task with a class
        /// name, whatever its Action; upload tasks carry "track", so each yields delete_track with
        /// its id.
        /// </summary>
        private void GetDelOperations(NSArray operations) {
            foreach (TransactionTask task in tasks) {
                if (task.IsCancelled) {
                    continue;
                }
                if (!(task is LibraryUploadTask)) {
                    continue;
                }
                if (string.IsNullOrEmpty(task.ItemClassName)) {
                    continue;
                }
                NSDictionary o = new NSDictionary();
                operations.Add(o);
                o.Add("operation", string.Format("delete_{0}", task.ItemClassName));
                o.Add("pid", (long)task.ItemId);
            }
        }
    }
}

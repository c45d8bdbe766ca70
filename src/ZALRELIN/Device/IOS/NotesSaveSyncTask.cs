/*
 * Saves pending note changes to the device by one of two routes, chosen by the device's major
 * version. For version 11 and later, NotesSaveSyncTask edits the notes SQLite store in the local
 * backup through the Prepare method of each NoteSyncTask subclass (clear all, folder, note,
 * attachment). It then commits, rebuilds the backup and restores it to the device, and it restores
 * the local file if any of this fails. For older versions, it sends the queued notes as one
 * process-changes message over a mobile sync session and remaps their ids from the device's reply.
 * AddTasks must be called before OnWork, because UpdateDB reads saveTasks.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Common;
using System.Collections;
using System.IO;
using System.Linq;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Base for save steps whose Prepare writes one change into an open notes database and stores
    /// the outcome in IsSuccess.
    /// </summary>
    abstract class NoteSyncTask : SyncItemAsyncTask, ITransactionAsyncTask
    {

        public NoteSyncTask(IDataItem item, SyncItemCompletedHandler itemCompleted, Object userState)
            : base(null, null, null, userState, itemCompleted, item)
        {
            
        }
        public bool WithCount
        {
            // True only for an Add of a NoteItem; folders, attachments and other actions give
            // false.
            get { return this.Action == SyncItemAction.Add && this.DataItem is NoteItem; }
        }

        public abstract bool Prepare(ZALRELIN.Device.Base.INotesDB db);
    }

    class ClearAllNotesTask : NoteSyncTask
    {
        NotesManager owner;
        public ClearAllNotesTask(NotesManager owner, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, itemCompleted, userState)
        {
            this.owner = owner;
        }  

        public override bool Prepare(Base.INotesDB db)
        {
            // Zero cleared rows still counts as success here, unlike the update tasks below, which
            // need at least one affected row.
            this.IsSuccess = (db.ClearAll() >= 0);
            return this.IsSuccess;
        }
    }

    class NoteFolderSaveTask :  NoteSyncTask
    {
        public NoteFolderSaveTask(NoteFolder item,  SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
            
        }

        public override bool Prepare(Base.INotesDB db)
        {
            NoteFolder folder = this.DataItem;
            this.IsSuccess = (db.UpdateFolder(folder) > 0);
            return this.IsSuccess;

        }

        public NoteFolder DataItem
        {
            get { return (NoteFolder)base.DataItem; }
        }
       
    }

    class NoteItemSaveTask : NoteSyncTask
    {
        public NoteItemSaveTask(NoteItem item,  SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {
            
        }

        public override bool Prepare(Base.INotesDB db)
        {
            this.IsSuccess = (db.UpdateItem(this.DataItem) > 0);
            return this.IsSuccess;
        }

        public NoteItem DataItem
        {
            get { return (NoteItem)base.DataItem; }
        }
    }

    class NoteItemAttachmentSaveTask : NoteSyncTask
    {
        public NoteItemAttachmentSaveTask(NoteAttachment item, SyncItemCompletedHandler itemCompleted, object userState)
            : base(item, itemCompleted, userState)
        {

        }

        public override bool Prepare(Base.INotesDB db)
        {
            this.IsSuccess = (db.UpdateAttachment(this.DataItem) > 0);
            return this.IsSuccess;

        }

        public NoteAttachment DataItem
        {
            get { return (NoteAttachment)base.DataItem; }
        }
    }


    class NotesSaveSyncTask : MobileSyncTask
    {
        private NotesManager owner;



        /// <summary>
        /// Queued notes keyed by Id; a later note with the same Id replaces the earlier one.
        /// </summary>
        private Dictionary<int, NoteItem> items = new Dictionary<int, NoteItem>();
        /// <summary>
        /// Set by AddTasks and read by UpdateDB and OnCompleted; it stays null until AddTasks is
        /// called.
        /// </summary>
        private ICollection<NoteSyncTask> saveTasks;
        private List<NoteAttachment> attachmentlist;
        /// <summary>
        /// Counts folder tasks over all AddTasks calls.
        /// </summary>
        private int folderTaskCount = 0;

        public NotesSaveSyncTask(NotesManager owner, SyncCompletedHandler completed, Object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
            attachmentlist = new List<NoteAttachment>();
        }

        public void AddNoteItem(NoteItem item)
        {
            items[item.Id] = item;
        }


        public void AddTasks(ICollection<NoteSyncTask> tasks)
        {
            // The collection is replaced on each call, while items, attachmentlist and
            // folderTaskCount keep adding up.
            saveTasks = tasks;
            foreach (var t in tasks)
            {
                if (t.DataItem is NoteItem)
                {
                    AddNoteItem((NoteItem)t.DataItem);
                }
                else if (t.DataItem is NoteFolder)
                {
                    folderTaskCount++;                   
                }
                else if (t.DataItem is NoteAttachment)
                {
                    attachmentlist.Add((NoteAttachment)t.DataItem);
                }
            }
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            if (saveTasks != null)
            {
                foreach (var t in saveTasks)
                {
                    // Each save task receives this task's completion arguments, so every per-item
                    // caller sees the overall outcome.
                    t.FireCompleted(e);
                }
            }
            base.OnCompleted(e); 
        }

        protected override bool OnWork(Object workUserState)
        {
            
            bool r;
            // Devices with major version 11 or later take the database-and-restore route; older
            // ones save over mobile sync.
            if (owner.Device.BaseDevice.Info.ProductVersion.Major >= 11)
            {
                r= UpdateAndUpload(owner.Device.BaseDevice);
            }
            else
            {
                r = SaveBySync();
            }
            return r && base.OnWork(workUserState);
        }

        bool UpdateAndUpload(AMDevice baseDevice)
        {
            bool r = false;
            string backupDir = Path.Combine(ZALRELIN.Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, owner.Device.BaseDevice.UDID);
            string noteDBPath = Path.Combine(backupDir, owner.Device.BaseDevice.GetBackupFilePath("AppDomainGroup-group.com.apple.notes", "NoteStore.sqlite"));
            // The local database is copied first; on failure the copy is put back and the folder
            // sync state is reset to Undefined, and on success the copy is deleted. If no copy
            // could be made, neither step runs.
            using(var bak= new FileBackupHelper(noteDBPath))
            {
                bool isBackup = bak.Backup();
                try
                {
                    r = UpdateDB(baseDevice, noteDBPath);
                }
                finally
                {
                    if (isBackup)
                    {
                        if (r)
                        {
                            bak.Delete();
                        }
                        else
                        {
                            owner.Folders.SyncState = SyncState.Undefined;
                            bak.Restore();
                        }                       
                    }
                }
            }
                
            return r;
        }

        private bool UpdateDB(AMDevice baseDevice, string dbPath)
        {
            bool r = false;
            using (Base.INotesDB db = Base.NotesDB.GetDB(dbPath, baseDevice.Info.ProductVersion, true))
            {
                if (db.Exists)
                {
                    // One step per save task, plus one more.
                    this.StepCount = saveTasks.Count+1;
                    // An item queued twice (Put queues its attachment, and the save of its folder
                    // takes the attachment again) is written once.
                    HashSet<object> prepared = new HashSet<object>();
                    foreach (var t in saveTasks)
                    {
                        // Cancelling stops further writes, but the writes made so far are still
                        // committed below.
                        if (this.IsCancelled)
                        {
                            break;
                        } 
                        // A non-null item that was already prepared counts as success without a
                        // second write, and the clear-all task's null item always goes to Prepare.
                        // The results are OR-ed, so one success is enough: three tasks giving
                        // false, true, false leave r true.
                        bool rr = (t.DataItem != null && !prepared.Add(t.DataItem)) || t.Prepare(db);
                        r |= rr;
                        IncStep();                       
                    }
                }
                else
                {
                    r = false;
                }
                // Commit runs even when the database does not exist or no task succeeded.
                db.Commit();
                if (r)
                {
                    // Files are uploaded only when at least one task succeeded.
                    r = UploadFilesByBackup(baseDevice);             
                }
            }
            return r;
        }

        bool UploadFilesByBackup(AMDevice baseDevice)
        {
            bool r = false;

            IOSDevice device = owner.Device;

            // all file of iTunes are hashed 
            string backupDir = Path.Combine(ZALRELIN.Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, baseDevice.UDID);

            MutableDirectoryInfo RestoreDirInfo = new MutableDirectoryInfo(Path.Combine(ZALRELIN.Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));
            MutableDirectoryInfo BackupDirInfo = new MutableDirectoryInfo(backupDir);
            // The build task gets the backup and restore folders for this UDID and the attachments
            // gathered by AddTasks.
            NotesMbdbBuildTask notesBuildTask = new NotesMbdbBuildTask(device, BackupDirInfo, RestoreDirInfo, attachmentlist,null,null);
            if (ExecuteTask(notesBuildTask))
            {
                // In restore mode a successful build is enough; otherwise the result comes from
                // running the restore manager's task on the two folders.
                if (device.IsRestoreMode)
                {
                    r = true;
                }
                else
                {
                    r = ExecuteTask(device.RestoreManager.GetRestoreTask(RestoreDirInfo, BackupDirInfo, null, null));
                }
            }
            return r;
        }

        private bool SaveBySync()
        {
            bool r = false;
            MobileSyncService syncService = base.SyncService;
            if (syncService.Start())
            {
                using (MobileSyncSession session = syncService.NewNotesSession)
                {
                    // If the service cannot start, nothing is saved and false is returned.
                    r = SyncSaveNote(base.SyncService, session);
                }
            }
            return r;
        }

        private bool SyncSaveNote(MobileSyncService syncService, MobileSyncSession session)
        {
            NSDictionary syncObj = BuildNotes();
            MobileSyncTask.RequestTask requestTask = new MobileSyncTask.RequestTask(syncService,
                session.GetProcessChangesMessage(syncObj, new string[0]), OnSaveNote, null);

            return base.ExecuteTask(requestTask);
        }

        private void OnSaveNote(Object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Ok)
            {
                NSPropertyList arrayPropertyList = e.SyncResult as NSPropertyList;
                if (arrayPropertyList != null)
                {
                    if (arrayPropertyList.ContectType == NSDataType.Array)
                    {
                        NSArray arrayContent = arrayPropertyList.ContentArray;
                        if (arrayContent != null)
                        {
                            if (arrayContent.Count > 2)
                            {
                                // Id mappings from old sync ids to new ones are read from the
                                // third element of the reply.
                                NSDictionary deviceRecordsDictionary = arrayContent[2] as NSDictionary;
                                if (deviceRecordsDictionary != null)
                                {
                                    foreach (NoteItem item in this.items.Values)
                                    {
                                        try
                                        {
                                            // Notes without a syncId, or whose syncId is missing
                                            // from the reply, keep their current id.
                                            if (!String.IsNullOrEmpty(item.Record.syncId))
                                            {
                                                String newSyncID = deviceRecordsDictionary.TryGetValue(item.Record.syncId, String.Empty);
                                                if (!String.IsNullOrEmpty(newSyncID))
                                                {
                                                    //notes/85,000,vCard  /165target    
                                                    //we should get 165
                                                    int id = 0;
                                                    try
                                                    {
                                                        // Takes the text after the last '/', or the whole
                                                        // string when there is none, then its leading
                                                        // digits: "a/42x" gives 42, while "a/x42" leaves no
                                                        // digits and Int32.Parse throws.
                                                        string tail = newSyncID.Substring(newSyncID.LastIndexOf('/') + 1).Trim();
                                                        id = Int32.Parse(new string(tail.TakeWhile(Char.IsDigit).ToArray()));
                                                    }
                                                    catch
                                                    {
                                                        // If parsing fails the error is passed on and logged
                                                        // below, and the item keeps its id.
                                                        throw;
                                                    }
                                                    item.Record.id = id;
                                                    item.AcceptChanges();
                                                }
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            // A failure for one note is logged here and the loop
                                            // goes on with the next note.
                                            Loger.WriteLine("Remap new Notes Error: ", ee);
                                        }
                                    }
                                }
                                // Every queued note is accepted whenever the reply has more than
                                // two elements, even if its third element is not a dictionary or
                                // the note was not remapped.
                                foreach (NoteItem item in this.items.Values)
                                {
                                    item.AcceptChanges();
                                }
                            }
                        }
                    }
                }
            }
        }

        private NSDictionary BuildNotes()
        {
            NSDictionary syncObj = new NSDictionary();
            foreach (NoteItem item in this.items.Values)
            {
                NoteEntityRecord record = new NoteEntityRecord();
                record.Title = item.Title;
                // The new record's Key becomes the note's syncId, so OnSaveNote can look the note
                // up in the device's reply.
                item.Record.syncId = record.Key;

                record.CreateTime = item.AddedTime;
                record.ModifiedTime = item.ModifiedTime;
                record.contentType = "text/plain";
                record.Content = item.Content;

                // SetEntity takes the note's ItemState together with the record and returns the
                // key and value added to the message.
                var pair = RecordEntity.SetEntity(item.ItemState, record, RecordEntity.EntityType.Note);
                syncObj.Add(pair.Key, pair.Value);

            }


            return syncObj;
        }
      
    }
}

/*
 * Loads all notes from the device over a mobile sync session and rebuilds the manager's folder
 * list from them. OnWork sends a get-all-records request and then an acknowledge-changes request,
 * and OnLoadNotes handles both replies. It deserializes every note entity in a reply into
 * noteRecordList. After the session closes, LoadData clears the folders, adds a phone folder and a
 * Notes folder, and fills them from that list.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Serialization;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    class NotesLoadSyncTask : MobileSyncTask
    {
        NotesManager owner;
        /// <summary>
        /// Keyed by a sequential id assigned in OnLoadNotes; entries from both requests' replies
        /// end up here.
        /// </summary>
        private Dictionary<int, NoteEntityRecord> noteRecordList = new Dictionary<int, NoteEntityRecord>();

        public NotesLoadSyncTask(NotesManager owner, SyncCompletedHandler completed, Object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
        }

        protected override bool OnWork(Object workUserState)
        {
            bool r = true;
            MobileSyncService syncService = base.SyncService;
            if (syncService.Start())
            {
                using (MobileSyncSession session = syncService.NewNotesSession)
                {
                    List<MobileSyncTask.RequestTask> syncRequestTasks = new List<MobileSyncTask.RequestTask>(4);
                    syncRequestTasks.Add(new MobileSyncTask.RequestTask(syncService,
                        session.GetAllRecordsFromDeviceRequest, OnLoadNotes, null));
                    syncRequestTasks.Add(new MobileSyncTask.RequestTask(syncService,
                        session.AcknowledgeChangesFromDeviceRequest, OnLoadNotes, null));

                    foreach (MobileSyncTask.RequestTask syncRequestTask in syncRequestTasks)
                    {
                        // &= still runs every request after one fails, and the result is false if
                        // any of them failed.
                        r &= base.ExecuteTask(syncRequestTask);
                    }

                }

                // LoadData runs whenever the service started, even if a request failed; if Start
                // fails, nothing is loaded and true is returned.
                LoadData();
            }
            return r;
        }

        private void LoadData()
        {
            owner.Folders.ListClear();
            NoteFolder folderMyPhone = owner.Folders.AddMyPhoneFolder("On My Phone");
            NoteFolder folder = owner.Folders.Add("Notes");
            folder.Kind = MediaFolderKind.SmartVideo;


            foreach (NoteEntityRecord currRecord in noteRecordList.Values)
            {
                // Each item is built with the phone folder as its parent but is listed in the
                // Notes folder.
                NoteItem item = new NoteItem(folderMyPhone, currRecord);

                folder.Items.ListAdd(item);
                item.AcceptChanges();
            }

            owner.Folders.AcceptChanges();

        }

        private void OnLoadNotes(Object sender, SyncCompletedEventArgs e)
        {
            NSPropertyList arrayPropertyList = (NSPropertyList)e.SyncResult;
            if (e.Result == SyncResult.Ok && arrayPropertyList != null && arrayPropertyList.ContectType == NSDataType.Array)
            {
                NSArray arrayContent = arrayPropertyList.ContentArray;
                // Records come from the third element of the reply array; a shorter reply adds
                // nothing.
                if (arrayContent.Count > 2)
                {
                    NSDictionary deviceRecordsDictionary = arrayContent[2] as NSDictionary;
                    if (deviceRecordsDictionary != null)
                    {
                        PListSerializer converter = new PListSerializer();
                        Dictionary<string, object>.Enumerator it = ((Dictionary<string, object>)deviceRecordsDictionary).GetEnumerator();

                        while (it.MoveNext())
                        {
                            KeyValuePair<string, object> entity = it.Current;
                            if (RecordEntity.GetEntityType(entity) == RecordEntity.EntityType.Note)
                            {
                                NoteEntityRecord noteRecord = (NoteEntityRecord)converter.Deserialize((NSDictionary)entity.Value, typeof(NoteEntityRecord));
                                // The dictionary key of the entity is kept on the record.
                                noteRecord.Key = entity.Key;
                                // Ids follow the list size at insertion, so the first note gets 0
                                // and the next 1; ids stay unique because entries are never
                                // removed.
                                noteRecord.Id = noteRecordList.Count; //auto increment
                                noteRecordList.Add(noteRecord.Id, noteRecord);
                            }

                        }
                    }
                }
            }
        }
    }
}

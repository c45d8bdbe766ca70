/*
 * Batches contact records of mixed change states into one process-changes command, then maps the
 * device reply back onto each record and reports a result per record. Callers queue records
 * through AddRecord before the task runs. CreateCmdProtocol turns the queued list into a
 * dictionary of record entries. OnCompleted checks the reply and hands new ids to added records,
 * and RaiseCompletedEvent fires the task-level handler and then each record's handlers. The queued
 * list and the hasAddState flag are shared by all three steps, so every record must be added
 * before the command is built.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS {
    public class BaseRecordsModifyTask : ContactTaskBase {
        public BaseRecordsModifyTask(SyncCompletedHandler complete, SyncItemCompletedHandler itemComplete, object asyncState) : base(asyncState) {
            this.syncItemCompleted = itemComplete;
            this.syncCompleted = complete;
        }
        /// <summary>
        /// Handler-less form, used by ContactListSaveTask, which subscribes to the Complete event
        /// instead.
        /// </summary>
        public BaseRecordsModifyTask() : this ((SyncCompletedHandler )null, (SyncItemCompletedHandler )null, (object )null) { }
        public BaseRecordsModifyTask(SyncItemCompletedHandler itemComplete, object userstate) : this(null, itemComplete, userstate) { }
        public BaseRecordsModifyTask(SyncCompletedHandler complete, object userstate) : this(complete, null, userstate) { }

        #region implement
        /// <summary>
        /// Builds [command name, namespace, entries]. Each record turns itself into a key/value
        /// pair for its own state. A record that yields an empty key is skipped, and when two
        /// records give the same key only the first one is kept.
        /// </summary>
        protected override Serialization.NSArray CreateCmdProtocol {
            get {
                Serialization.NSArray rootArray = new Serialization.NSArray();
                rootArray.Add("SDMessageProcessChanges");
                rootArray.Add(ContactProtocols.NAMESPACE);
                Serialization.NSDictionary entityDic = new Serialization.NSDictionary();
                foreach (var item in recordList) {
                    var p = item.Record.ToPair(item.State);
                    if (string.IsNullOrEmpty(p.Key))
                        continue;
                    if (!entityDic.ContainsKey(p.Key))
                        entityDic.Add(p.Key, p.Value);
                }
                rootArray.Add(entityDic);

                return rootArray;
            }
        }
        /// <summary>
        /// Counts the queued list rather than the built entries, so skipped and duplicate-key
        /// records are included.
        /// </summary>
        public int Count { get { return recordList.Count; } }

        /// <summary>
        /// The reply is checked only when the exchange itself succeeded. If any record was added,
        /// element 2 must be a dictionary from add keys to new ids. Otherwise element 2 must equal
        /// the empty-parameter marker. Any mismatch in shape fails the whole task.
        /// </summary>
        protected override void OnCompleted(Serialization.NSArray resultCmdProtocol) {
            bool formateOk = true;
            if (this.SyncResult == SyncResult.Success) {

                if (resultCmdProtocol != null && resultCmdProtocol.Count >= 3) {
                    if (hasAddState) {
                        if ((resultCmdProtocol[2] as Serialization.NSDictionary) != null) {
                            Serialization.NSDictionary dic = resultCmdProtocol[2] as Serialization.NSDictionary;
                            foreach (var item in recordList) {
                                if (item.State != DataItemState.Added)
                                    continue;

                                // Only added records are looked up here; a record whose add key is
                                // missing from the reply fails on its own without failing the
                                // batch.
                                string key = item.Record.KeyAdd;
                                // Only added records are looked up; a record whose
                                // add key is not in the reply fails on its own without failing the
                                // batch.
                                if (dic.ContainsKey(key)) {
                                    // The reply value is cast to string before it is passed to
                                    // RefreshKey, so a non-string value throws
                                    // InvalidCastException.
                                    string val = (string)dic[key];
                                    item.Record.RefreshKey(val);
                                } else {
                                    item.SyncResult = SyncResult.Fail;
                                    item.ErrorText = "Add Response not FindKey:" + item.Record.recordType;
                                    ZALRELIN.Loger.WriteLine(item.ErrorText, LogerLevel.Debug);
                                }
                            }
                        } else
                            formateOk = false;
                    } else {
                        // The 'as string' null test runs first, so a non-string element 2 fails
                        // the format check instead of throwing at the cast.
                        if (resultCmdProtocol[2] as string == null || !string.Equals((string)resultCmdProtocol[2], ContactProtocols.EmptyParameterString))
                            formateOk = false;
                    }
                } else {
                    formateOk = false;
                }
            }

            // A malformed reply copies the task's failure and error text onto every record, so
            // each item callback reports it.
            if (!formateOk) {
                SyncResult = SyncResult.Fail;
                ErrorText = "查询失败";
                foreach (var item in recordList) {
                    item.ErrorText = this.ErrorText;
                    item.SyncResult = this.SyncResult;
                }
            }
        }

        /// <summary>
        /// The base completion runs first, then the task-level handler. After that, for each
        /// record, its own callback and the shared item handler are called with equal arguments.
        /// </summary>
        protected override void RaiseCompletedEvent(EventArgs e) {
            base.RaiseCompletedEvent(e);
            if (this.syncCompleted != null) {
                syncCompleted(this, new SyncCompletedEventArgs(AsyncState, SyncResult, 0, ErrorText));
            }
            foreach (var item in recordList) {
                SyncItemAction act;
                // Maps the queued change state to the reported action; any state without a case
                // falls back to Exec.
                switch (item.State) {
                    case DataItemState.Added:
                        act = SyncItemAction.Added;
                        break;
                    case DataItemState.Modified:
                        act = SyncItemAction.Modified;
                        break;
                    case DataItemState.Deleted:
                        act = SyncItemAction.Deleted;
                        break;
                    default:
                        act = SyncItemAction.Exec;
                        break;
                }

                if (item.Complete != null) {
                    item.Complete(this, new SyncItemCompletedEventArgs(AsyncState, AsyncState, item.SyncResult, 0, item.ErrorText, act));
                }
                if (this.syncItemCompleted != null) {
                    syncItemCompleted(this, new SyncItemCompletedEventArgs(AsyncState, AsyncState, item.SyncResult, 0, item.ErrorText, act));
                }
            }
        }
        #endregion
        /// <summary>
        /// One queued change: the record, its requested state, an optional per-record callback, and
        /// a result that starts as Success and may be lowered by OnCompleted.
        /// </summary>
        public class ModifyRecordItem {
            public DataItemState State;
            public ContactRecordBase Record;
            public SyncItemCompletedHandler Complete;
            public SyncResult SyncResult = SyncResult.Success;
            public string ErrorText;
        }

        /// <summary>
        /// Set as soon as any Added record is queued; it decides which reply shape OnCompleted
        /// expects.
        /// </summary>
        private bool hasAddState;
        SyncItemCompletedHandler syncItemCompleted;
        SyncCompletedHandler syncCompleted;
        List<ModifyRecordItem> recordList = new List<ModifyRecordItem>();

        #region add record

        public void AddRecord(DataItemState state, ContactRecordBase record, SyncItemCompletedHandler complete) {
            if (record == null)
                throw new ArgumentNullException("Record");
            // Only states describing an actual change are accepted; Unchanged, New and Unknown are
            // rejected before anything is queued.
            if (state == DataItemState.Unchanged || state == DataItemState.New || state == DataItemState.Unknown)
                throw new ArgumentNullException("itemState");
            recordList.Add(new ModifyRecordItem() { State = state, Record = record, Complete = complete });
            if (state == DataItemState.Added)
                hasAddState = true;
        }
        public void AddRecord(DataItemState state, ContactRecordBase record) {
            this.AddRecord(state, record, null);
        }

        #endregion
    }
}

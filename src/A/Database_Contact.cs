/*
 * Synchronises calendar data and a call list with a connected device through queued, weighted
 * tasks. ELF sends a single clear-changes request and empties the calendar store's MD and LD lists
 * only when the device replies with success. FLF collects calendars and events, then sends up to
 * four record batches in a fixed order: calendars, events, recurrences, extras. Its reply handlers
 * write device-assigned ids back into the store's rows. ILF owns a KLF call list and a task queue;
 * KLF fills the list from a file that MLF copies from the device when needed, and OLF and PLF are
 * pending NLF records committed against an opened TSB.
 */
namespace A
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using ZALRELIN.Base;
    using ZALRELIN.Device;
    using ZALRELIN.Device.IOS.Calendars;
    using ZALRELIN.Device.IOS.Contacts;
    using ZALRELIN.Device.Protocols;
    using ZALRELIN.FileSystem;
    using WUL;
    using WUL.I;
    using WUL.IOC;
    using WUL.Localization;
    using WUL.Types;

    internal class ELF : NBF
    {
        private const string ClearChangesFailed = "Couldn't clear changes on device";

        /// <summary>
        /// Store whose MD and LD lists are emptied after a confirmed clear; its PS.VC is also
        /// passed to the base constructor.
        /// </summary>
        private KKF calendarStore;

        private bool changesCleared;

        public ELF(KKF store, SyncCompletedHandler completed, object state)
            : base(store.PS.VC, completed, state)
        {
            this.calendarStore = store;
        }

        /// <summary>
        /// Builds one message from the transaction's GB request with OnClearChangesCompleted as its
        /// handler and sends it through UE. If base.VF.BB() is false, nothing is sent and false is
        /// returned. Otherwise base.I runs only after both the handler flag and the send result are
        /// true, because the &amp;&amp; chain short-circuits.
        /// </summary>
        protected override bool I(object state)
        {
            bool result = false;
            if (base.VF.BB())
            {
                // The transaction is disposed when this block ends, after UE has been handed the
                // message.
                using (KBF transaction = base.VF.EB)
                {
                    RQK request = transaction.GB;
                    NBF.MBF message = new NBF.MBF(base.VF, request, new SyncCompletedHandler(this.OnClearChangesCompleted), WZF.I);
                    result = base.UE(message);
                }
            }
            return this.changesCleared && result && base.I(state);
        }

        private void OnClearChangesCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Any result other than 1 returns at once, leaving changesCleared at its previous
            // value, which is false unless an earlier reply set it.
            if (e.Result != (IHK)1)
            {
                return;
            }
            VQK response = UAG.I(e.SyncResult);
            if (response != null)
            {
                RQK items = response.I;
                // A reply with more than two items carries text at index 2, and matching
                // VZF.I(5292) marks the clear as failed. Other text in that slot leaves the flag
                // unchanged. A reply with two or fewer items counts as success.
                if (items.Count > 2)
                {
                    string text = items[2].ToString();
                    if (text.Equals(VZF.I(5292)))
                    {
                        this.changesCleared = false;
                    }
                }
                else
                {
                    this.changesCleared = true;
                    // Local lists are emptied only on the success path, so a refused clear keeps
                    // local data intact.
                    this.calendarStore.MD.ListClear();
                    this.calendarStore.LD.ListClear();
                }
            }
        }
    }

    internal partial class FLF : NBF
    {
        /// <summary>
        /// Supplies the MD and LD rows whose ids are rewritten from device replies, plus the
        /// PS.SC.TimeZone used for timed events.
        /// </summary>
        private KKF calendarStore;

        /// <summary>
        /// Kept so HB can forward the final completion arguments to every item that was queued
        /// here.
        /// </summary>
        private ICollection<GLF> items;

        /// <summary>
        /// Calendars to send, keyed by TB; registering another calendar with the same TB replaces
        /// the earlier one.
        /// </summary>
        private Dictionary<int, LKF> calendars = new Dictionary<int, LKF>();

        /// <summary>
        /// Events to send, keyed by TB with the same last-wins rule as calendars.
        /// </summary>
        private Dictionary<int, OKF> events = new Dictionary<int, OKF>();

        public FLF(KKF store, SyncCompletedHandler completed, object state)
            : base(store.PS.VC, completed, state)
        {
            this.calendarStore = store;
        }

        public void VF(OKF calendarEvent)
        {
            this.events[calendarEvent.TB] = calendarEvent;
        }

        public void VF(LKF calendar)
        {
            this.calendars[calendar.TB] = calendar;
        }

        /// <summary>
        /// Routes each item by which cast succeeds, testing the event cast (XBG) before the
        /// calendar cast (YBG), so an item matching both is sent as an event. Items matching
        /// neither stay in items and still receive HB notifications, but no record is built for
        /// them.
        /// </summary>
        public void VF(ICollection<GLF> items)
        {
            this.items = items;
            foreach (GLF item in items)
            {
                if (XBG.I(item.VF) != null)
                {
                    VF(FBG.I(item.VF));
                }
                else if (YBG.I(item.VF) != null)
                {
                    VF(CBG.I(item.VF));
                }
            }
        }

        /// <summary>
        /// items stays null unless VF(ICollection) was called, and in that case only the base
        /// completion runs.
        /// </summary>
        protected override void HB(SyncCompletedEventArgs args)
        {
            if (this.items != null)
            {
                foreach (GLF item in this.items)
                {
                    item.ZE(args);
                }
            }
            base.HB(args);
        }

        /// <summary>
        /// result starts true, so when base.VF.BB() is false the outcome depends on base.I alone.
        /// </summary>
        protected override bool I(object state)
        {
            bool result = true;
            if (base.VF.BB())
            {
                using (KBF transaction = base.VF.EB)
                {
                    result &= SyncToDevice(base.VF, transaction);
                }
            }
            return result && base.I(state);
        }

        /// <summary>
        /// Each message is sent only when its record set is non-empty. Results are combined with
        /// &amp;=, which does not short-circuit: a failed send makes the method return false, but
        /// later stages are still built and sent. Events, recurrences and extras are skipped
        /// entirely when no events were registered.
        /// </summary>
        private bool SyncToDevice(JBF session, KBF transaction)
        {
            bool result = true;
            base.VF = 5;
            if (this.calendars.Count > 0)
            {
                TQK calendarRecords = BuildCalendarRecords();
                NBF.MBF calendarMessage = new NBF.MBF(session, transaction.BB(calendarRecords, new string[0]), new SyncCompletedHandler(this.OnCalendarsAdded), null);
                result &= base.UE(calendarMessage);
            }
            base.ZF();
            if (this.events.Count > 0)
            {
                TQK eventRecords = new TQK();
                BuildEventRecords(eventRecords);
                base.ZF();
                if (eventRecords.Count > 0)
                {
                    NBF.MBF eventMessage = new NBF.MBF(session, transaction.BB(eventRecords, new string[0]), OnEventsAdded, null);
                    result &= base.UE(eventMessage);
                }
                base.ZF();
                TQK recurrenceRecords = new TQK();
                BuildRecurrenceRecords(recurrenceRecords);
                if (recurrenceRecords.Count > 0)
                {
                    NBF.MBF recurrenceMessage = new NBF.MBF(session, transaction.BB(recurrenceRecords, new string[0]), OnRecurrencesAdded, null);
                    result &= base.UE(recurrenceMessage);
                }
                base.ZF();
                TQK extraRecords = new TQK();
                XF(extraRecords);
                if (extraRecords.Count > 0)
                {
                    NBF.MBF extraMessage = new NBF.MBF(session, transaction.BB(extraRecords, new string[0]), YF, null);
                    result &= base.UE(extraMessage);
                }
                base.ZF();
            }
            return result;
        }

        /// <summary>
        /// Acts only on result 1 with a response of type 9 and more than two items. Item 2 is
        /// converted by JAG.I into a map from the syncId values set in BuildCalendarRecords to
        /// device keys. Events in LD that point at a calendar's old id are moved to its new id.
        /// AcceptChanges on MD runs whenever the list had more than two items, even when the map is
        /// null.
        /// </summary>
        private void OnCalendarsAdded(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result != (IHK)1)
            {
                return;
            }
            VQK response = UAG.I(e.SyncResult);
            if (response == null || response.I != (WQK)9)
            {
                return;
            }
            RQK responseItems = response.I as RQK;
            if (responseItems != null && responseItems.Count > 2)
            {
                TQK idMap = JAG.I(responseItems[2]);
                if (idMap != null)
                {
                    foreach (NYH row in this.calendarStore.MD)
                    {
                        LKF calendar = CBG.I(row);
                        // A key without a '/' or a non-numeric segment makes int.Parse or the
                        // indexer throw; the catch logs it and the loop moves on to the next
                        // calendar.
                        try
                        {
                            if (!string.IsNullOrEmpty(calendar.BT.syncId))
                            {
                                // Read before BT.id is overwritten, so events still holding the
                                // old value can be matched.
                                int oldId = calendar.TB;
                                string deviceKey = idMap.GB(calendar.BT.syncId, string.Empty);
                                if (!string.IsNullOrEmpty(deviceKey))
                                {
                                    // The id is the text between the first and second '/'. For
                                    // example, "x/42" splits into ["x", "42"] and gives 42.
                                    int newId = int.Parse(deviceKey.Split('/')[1]);
                                    calendar.BT.id = newId;
                                    if (this.calendarStore.LD != null && this.calendarStore.LD.Count > 0)
                                    {
                                        foreach (SYH eventRow in this.calendarStore.LD)
                                        {
                                            OKF calendarEvent = FBG.I(eventRow);
                                            if (calendarEvent.JT == oldId)
                                            {
                                                // The JT change is bracketed by XZ and YZ on each
                                                // matching event.
                                                calendarEvent.XZ();
                                                calendarEvent.JT = newId;
                                                calendarEvent.YZ();
                                            }
                                        }
                                    }
                                    calendar.AU();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            VPK.I(VZF.I(6778), ex);
                        }
                    }
                }
                this.calendarStore.MD.AcceptChanges();
            }
        }

        /// <summary>
        /// Same reply checks as OnCalendarsAdded, but the map is keyed by each event's BT.I. Only
        /// events whose key appears in the map get a new TB. AcceptChanges on LD runs whenever both
        /// early-return checks pass, even if the reply had two or fewer items.
        /// </summary>
        private void OnEventsAdded(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result != (IHK)1)
            {
                return;
            }
            VQK response = UAG.I(e.SyncResult);
            if (response == null || response.I != (WQK)9)
            {
                return;
            }
            RQK responseItems = response.I as RQK;
            if (responseItems != null && responseItems.Count > 2)
            {
                TQK idMap = JAG.I(responseItems[2]);
                if (idMap != null)
                {
                    foreach (SYH row in this.calendarStore.LD)
                    {
                        OKF calendarEvent = FBG.I(row);
                        if (!string.IsNullOrEmpty(calendarEvent.BT.I))
                        {
                            string deviceKey = idMap.GB(calendarEvent.BT.I, string.Empty);
                            if (!string.IsNullOrEmpty(deviceKey))
                            {
                                int newId = int.Parse(deviceKey.Split('/')[1]);
                                calendarEvent.TB = newId;
                                calendarEvent.AU();
                            }
                        }
                    }
                }
            }
            this.calendarStore.LD.AcceptChanges();
        }

        private void OnRecurrencesAdded(object sender, SyncCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Each calendar gets a fresh record whose Z key is stored in BT.syncId; that key is how
        /// OnCalendarsAdded later finds the calendar in the reply map. GPF.I turns the calendar's
        /// FAB state and the record into the key and value added to the batch.
        /// </summary>
        private TQK BuildCalendarRecords()
        {
            TQK records = new TQK();
            foreach (LKF calendar in this.calendars.Values)
            {
                CalendarEntityRecord calendarRecord = new CalendarEntityRecord();
                calendarRecord.title = calendar.Title;
                calendar.BT.syncId = calendarRecord.Z;
                KeyValuePair<string, object> entry = GPF.I(calendar.FAB, calendarRecord, GPF.FPF.IB);
                records.Add(entry.Key, entry.Value);
            }
            return records;
        }

        /// <summary>
        /// eventKeys maps each event's TB to its record key. An event whose BT.BB names another
        /// event processed earlier in this loop gets that event's key as originItemIDs; if the
        /// origin event comes later, no origin is set.
        /// </summary>
        private void BuildEventRecords(TQK records)
        {
            Dictionary<int, string> eventKeys = new Dictionary<int, string>();
            foreach (OKF calendarEvent in this.events.Values)
            {
                // FAB 4 and 16 produce full records. FAB 8 produces a record carrying only the id
                // and its FormatKey key. Every other state is skipped.
                if (calendarEvent.FAB != (IWH)4 && calendarEvent.FAB != (IWH)16)
                {
                    if (calendarEvent.FAB == (IWH)8)
                    {
                        CalendarEventRecord deletedRecord = new CalendarEventRecord();
                        deletedRecord.I = calendarEvent.TB;
                        deletedRecord.Z = deletedRecord.FormatKey();
                        KeyValuePair<string, object> deletedEntry = GPF.I(calendarEvent.FAB, deletedRecord, GPF.FPF.JB);
                        records.Add(deletedEntry.Key, deletedEntry.Value);
                    }
                    continue;
                }
                CalendarEventRecord eventRecord = new CalendarEventRecord();
                // The new record key is stored in BT.I so OnEventsAdded can map the device reply
                // back to this event.
                calendarEvent.BT.I = eventRecord.Z;
                eventRecord.allday = ((!calendarEvent.QT) ? 0 : 1);
                eventRecord.description = calendarEvent.CT;
                eventRecord.startdate = calendarEvent.ET.ToUniversalTime();
                eventRecord.enddate = calendarEvent.FT.ToUniversalTime();
                // When VBG.I holds for the end against start plus 100 years, the end is replaced
                // with exactly start plus 100 years.
                if (VBG.I(eventRecord.enddate, eventRecord.startdate.AddYears(100)))
                {
                    eventRecord.enddate = eventRecord.startdate.AddYears(100);
                }
                // All-day events get the fixed timezone text, and a span of whole days loses one
                // second at the end. For example, a start of 00:00 on day 1 and an end of 00:00 on
                // day 3 is 172800 s, which divides by 86400, so the end becomes 23:59:59 on day 2.
                if (calendarEvent.QT)
                {
                    eventRecord.timezone = VZF.I(6878);
                    if (VBG.I(eventRecord.enddate, eventRecord.startdate))
                    {
                        TimeSpan duration = eventRecord.enddate - eventRecord.startdate;
                        if ((int)duration.TotalSeconds % 86400 == 0)
                        {
                            eventRecord.enddate = eventRecord.enddate.AddSeconds(-1.0);
                        }
                    }
                }
                else
                {
                    // Timed events use the store's device time zone rather than a fixed value.
                    eventRecord.timezone = this.calendarStore.PS.SC.TimeZone;
                }
                if (calendarEvent.BT.BB > 0 && eventKeys.ContainsKey(calendarEvent.BT.BB))
                {
                    eventRecord.originItemIDs = new string[] { eventKeys[calendarEvent.BT.BB] };
                }
                eventRecord.location = calendarEvent.DT;
                eventRecord.summary = calendarEvent.Title;
                eventRecord.url = calendarEvent.MH;
                // Calendar reference text is formatted from JT with invariant culture, so digits
                // do not depend on the local machine's culture.
                eventRecord.calendar = new string[]
                {
                    string.Format(NumberFormatInfo.InvariantInfo, VZF.I(6885), new object[1]
                    {
                        calendarEvent.JT
                    })
                };
                KeyValuePair<string, object> entry = GPF.I(calendarEvent.FAB, eventRecord, GPF.FPF.JB);
                records.Add(entry.Key, entry.Value);
                // Only the first record per TB is remembered, so a later duplicate TB cannot
                // change an origin link that is already set.
                if (!eventKeys.ContainsKey(calendarEvent.TB))
                {
                    eventKeys.Add(calendarEvent.TB, entry.Key);
                }
            }
        }

        /// <summary>
        /// Builds a recurrence record for each event where NHB is true and FAB is not 8. BT.I is
        /// reassigned to the recurrence record's key, replacing the event record key stored by
        /// BuildEventRecords.
        /// </summary>
        private void BuildRecurrenceRecords(TQK records)
        {
            DateTime? until = null;
            foreach (OKF calendarEvent in this.events.Values)
            {
                if (!calendarEvent.NHB || calendarEvent.FAB == (IWH)8)
                {
                    continue;
                }
                CalendarRecurrenceRecord recurrenceRecord = new CalendarRecurrenceRecord();
                calendarEvent.BT.I = recurrenceRecord.Z;
                // A repeating event with HT 0 gets interval 1; otherwise HT is used as is. For
                // example, GT 2 with HT 0 gives 1, and GT 2 with HT 3 gives 3.
                if (calendarEvent.GT > 0 && calendarEvent.HT == 0)
                {
                    recurrenceRecord.interval = 1;
                }
                else
                {
                    recurrenceRecord.interval = calendarEvent.HT;
                }
                if (calendarEvent.GT != (ZALRELIN.Device.CalendarEventRepeatType)0)
                {
                    // Negative intervals skip the record; a repeat type of 0 never reaches this
                    // point.
                    if (calendarEvent.GT != (ZALRELIN.Device.CalendarEventRepeatType)0 && recurrenceRecord.interval >= 0)
                    {
                        recurrenceRecord.frequency = NSB.Z(calendarEvent.GT);
                        recurrenceRecord.owner = new string[]
                        {
                            string.Format(NumberFormatInfo.InvariantInfo, VZF.I(6749), new object[1]
                            {
                                calendarEvent.TB
                            })
                        };
                        // until starts as IT and is cleared when IT falls on the minimum or
                        // maximum date. A value that remains is capped at ET plus 100 years when
                        // VBG.I holds. With no until, and when VBG.I holds for FT against ET plus
                        // 10 years, until is set to ET plus 1 year.
                        recurrenceRecord.until = calendarEvent.IT;
                        if (calendarEvent.IT.Date == DateTime.MinValue.Date || calendarEvent.IT.Date == DateTime.MaxValue.Date)
                        {
                            until = null;
                            recurrenceRecord.until = until;
                        }
                        until = recurrenceRecord.until;
                        if (until.HasValue)
                        {
                            DateTime? currentUntil = recurrenceRecord.until;
                            if (currentUntil.HasValue && VBG.I(currentUntil.GetValueOrDefault(), calendarEvent.ET.AddYears(100)))
                            {
                                recurrenceRecord.until = calendarEvent.ET.AddYears(100);
                            }
                        }
                        else if (VBG.I(calendarEvent.FT, calendarEvent.ET.AddYears(10)))
                        {
                            recurrenceRecord.until = calendarEvent.ET.AddYears(1);
                        }
                        // Repeat type 2 also gets the fixed NSB.I day set and bydayfreq 5.
                        if (calendarEvent.GT == (ZALRELIN.Device.CalendarEventRepeatType)2)
                        {
                            recurrenceRecord.bydaydays = NSB.I;
                            recurrenceRecord.bydayfreq = 5;
                        }
                        // The record is added only when NSB.Z produced a frequency for the repeat
                        // type.
                        if (!string.IsNullOrEmpty(recurrenceRecord.frequency))
                        {
                            KeyValuePair<string, object> entry = GPF.I(calendarEvent.FAB, recurrenceRecord, GPF.FPF.MB);
                            records.Add(entry.Key, entry.Value);
                        }
                    }
                }
            }
        }
    }

    internal class GLF : ZTB, NGK
    {
        /// <summary>
        /// Both constructors pass their calendar or event to the base as the item;
        /// FLF.VF(ICollection) later tells them apart by cast.
        /// </summary>
        public GLF(LKF calendar, SyncItemCompletedHandler completed, object state)
            : base(null, null, null, state, completed, calendar)
        {
        }

        public GLF(OKF calendarEvent, SyncItemCompletedHandler completed, object state)
            : base(null, null, null, state, completed, calendarEvent)
        {
        }
    }

    /// <summary>
    /// Fixed path texts: absolute device folders, plus relative suffixes for a calendar SQLite file
    /// and its -shm and -wal companions.
    /// </summary>
    internal class HLF
    {
        public const string I = "Extras.db";

        public const string Z = "/var/mobile/";

        public const string AB = "/var/mobile/Library/";

        public const string BB = "/var/mobile/Library/Calendar/";

        public const string CB = "/../";

        public const string DB = "/../Library/Calendar/Calendar.sqlitedb";

        public const string EB = "/../Library/Calendar/Calendar.sqlitedb-shm";

        public const string FB = "/../Library/Calendar/Calendar.sqlitedb-wal";

        public HLF()
        {
        }
    }

    internal class ILF : XYH, NBI, FHK, DBI
    {
        /// <summary>
        /// Explicit interface access returns the same list as GE.
        /// </summary>
        ZYH XYH.GE => callLog;

        private NYF device;

        private KLF callLog;

        /// <summary>
        /// Holds queued work and pending NLF records; CommitRecords draws those records out of it.
        /// </summary>
        private YUK taskQueue;

        /// <summary>
        /// True only while ClearAll clears the list and queues the clear record; exposed through
        /// a_.
        /// </summary>
        private bool isClearing;

        public KLF GE => callLog;

        public NYF PS => device;

        /// <summary>
        /// Always throws, for every caller.
        /// </summary>
        public AGK HE(SyncCompletedHandler completed)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both accessors discard the handler, so subscribing to IE has no effect.
        /// </summary>
        public event CZH IE
        {
            add
            {
            }
            remove
            {
            }
        }

        public YYH IC => 0;

        public bool WE => taskQueue.Z;

        public int XE => -1;

        internal bool a_ => isClearing;

        /// <summary>
        /// The finalizer passes false so taskQueue is not touched during finalization; only the
        /// public RS() disposing path calls into it.
        /// </summary>
        ~ILF()
        {
            RS(false);
        }

        /// <summary>
        /// Disposes through the true path and then suppresses finalization, so the finalizer does
        /// not run again afterwards.
        /// </summary>
        public void RS()
        {
            RS(true);
            GC.SuppressFinalize(this);
        }

        private void RS(bool disposing)
        {
            if (disposing) taskQueue.Z();
        }

        public bool TE()
        {
            taskQueue.Z();
            return true;
        }

        public void UE()
        {
            taskQueue.Z();
        }

        public AGK VE() => VE(-1, null, null);

        public AGK VE(int timeout, SyncCompletedHandler completed, object state) => taskQueue.Z(timeout, completed, state);

        internal void NHB(ITK task) => taskQueue.Z(task);

        internal void OHB(ITK task) => taskQueue.AB(task);

        public AGK NHB(SyncCompletedHandler completed, object state) => taskQueue.AB(completed, state);

        /// <summary>
        /// With taskQueue.BB at zero or below, returns true without work; otherwise commits through
        /// CommitRecords. The state argument is not used.
        /// </summary>
        private bool CommitPending(ITK task, object state) => taskQueue.BB <= 0 || CommitRecords(task, WZF.I);

        /// <summary>
        /// All pending NLF records go to the task as a single QLF with weight 1. When none are
        /// pending, nothing runs and true is returned.
        /// </summary>
        private bool CommitRecords(ITK task, object state)
        {
            bool result = true;
            ICollection<NLF> pendingRecords = taskQueue.Z<NLF>();
            if (pendingRecords.Count > 0) result = task.UE(new QLF(this, pendingRecords, null, null), 1d);
            return result;
        }

        /// <summary>
        /// The batch runs an optional reload first and then ClearAll. The reload is added only when
        /// reload is true and the list is not already in state DS. The batch is started here and
        /// returned whatever IB returned.
        /// </summary>
        public AGK XB(bool reload, SyncCompletedHandler completed, object state)
        {
            RUK batch = new RUK(completed, state);
            if (reload && callLog.SyncState != ZGK.DS) batch.VF(callLog.NHB(null, null));
            batch.VF(new ITK(new USK(ClearAll), null));
            bool started = batch.IB();
            return batch;
        }

        public AGK XB(SyncCompletedHandler completed, object state) => XB(true, completed, state);

        /// <summary>
        /// An already loaded, empty list counts as cleared with no device work. Otherwise the local
        /// list is cleared and a PLF record is queued. The commit then runs as a subtask whose
        /// outcome becomes the result.
        /// </summary>
        private bool ClearAll(ITK task, object state)
        {
            bool result = false;
            if (callLog.SyncState == ZGK.DS && callLog.Count == 0) result = true;
            else
            {
                isClearing = true;
                bool flushed = TE();
                callLog.Clear();
                // Queued after callLog.Clear, so the commit started on the next line includes the
                // clear record.
                taskQueue.Z(new PLF(this, null, null));
                result = task.VE(VE(-1, OnClearAllCompleted, null));
                isClearing = false;
            }
            return result;
        }

        /// <summary>
        /// On success, local changes are accepted and the state becomes DS. On failure the state
        /// becomes DV, so a later YB load mode reloads instead of returning the cached list.
        /// </summary>
        private void OnClearAllCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == (IHK)1)
            {
                callLog.AcceptChanges();
                callLog.NHB();
                callLog.SyncState = ZGK.DS;
            }
            else
            {
                callLog.SyncState = ZGK.DV;
            }
        }

        /// <summary>
        /// Every mode except QBI.Z starts a CPF and returns it; QBI.Z returns null without starting
        /// anything.
        /// </summary>
        public AGK HCB(QBI mode, SyncCompletedHandler completed, object state)
        {
            if (mode != QBI.Z)
            {
                CPF backup = new CPF(PS, completed, state);
                bool started = backup.IB();
                return backup;
            }
            return null;
        }

        /// <summary>
        /// Modes Z and AB return an already completed TTK when the list is in state DS, and
        /// otherwise load through callLog.Z. Mode BB clears without reloading first. Any other mode
        /// throws.
        /// </summary>
        public AGK YB(OBI mode, SyncCompletedHandler completed, object state)
        {
            switch (mode)
            {
                case OBI.Z:
                case OBI.AB:
                    if (callLog.SyncState == ZGK.DS) return new TTK(true, completed, state);
                    return callLog.Z(completed, state);
                case OBI.BB:
                    return XB(false, completed, state);
                default:
                    {
                        throw new ArgumentOutOfRangeException(VZF.I(4948));
                    }
            }
        }

        /// <summary>
        /// Every mode except OBI.DB starts an NSF and returns it; OBI.DB returns null.
        /// </summary>
        public AGK ZB(OBI mode, SyncCompletedHandler completed, object state)
        {
            if (mode != OBI.DB)
            {
                NSF restore = new NSF(PS, completed, state);
                bool started = restore.IB();
                return restore;
            }
            return null;
        }
    }

    internal class JLF : SSB<RSB>, AZH, SBI, HHK, FWH, GHK
    {
        /// <summary>
        /// Gives the call access to the device's contact lookup and to the owner's task queue.
        /// </summary>
        private ILF owner;

        public JLF(ILF owner, RSB row)
            : base(row)
        {
            this.owner = owner;
        }

        /// <summary>
        /// When BCG.I yields a source call, its fields are copied; otherwise nothing changes. UP
        /// and JE are assigned through this object's own members rather than through base.
        /// </summary>
        public void ND(object source)
        {
            AZH call = BCG.I(source);
            if (call != null)
            {
                base.JP = call.JP;
                base.OP = call.OP;
                base.PM = call.PM;
                base.WT = call.WT;
                this.UP = call.UP;
                base.XT = call.XT;
                JE = call.JE;
            }
        }

        /// <summary>
        /// Resolves a name lazily. When RP is 0, a contact is looked up by JP and its TB is cached
        /// into RP. If that finds nothing, a lookup by RP follows, which is OD(0) when RP was still
        /// 0. A found contact's SG is cached in base.JE, so later contact edits are not seen. When
        /// no name is found, JP is returned instead.
        /// </summary>
        public override string JE
        {
            get
            {
                if (string.IsNullOrEmpty(base.JE))
                {
                    PZH contact = ACG.I;
                    if (base.RP == 0)
                    {
                        contact = owner.PS.EC.KQ.CG(base.JP);
                        if (contact != null)
                        {
                            base.RP = contact.TB;
                        }
                    }
                    if (contact == null)
                    {
                        contact = owner.PS.EC.KQ.OD(base.RP);
                    }
                    if (contact != null)
                    {
                        base.JE = contact.SG;
                    }
                }
                if (!string.IsNullOrEmpty(base.JE))
                {
                    return base.JE;
                }
                return base.JP;
            }
            set
            {
                base.JE = value;
            }
        }

        /// <summary>
        /// Creates the commit record through AF and queues it on the owner via OHB without running
        /// it.
        /// </summary>
        public override AGK AB(SyncItemCompletedHandler completed, object state)
        {
            ITK task = AF(completed, state);
            IGB.OHB(task);
            return task;
        }

        /// <summary>
        /// Builds the record without queuing it; KLF.AF uses this to fill a batch instead.
        /// </summary>
        internal ITK AF(SyncItemCompletedHandler completed, object state)
        {
            return new OLF(this, completed, state);
        }

        public ILF IGB
        {
            get
            {
                return owner;
            }
        }
    }

    internal class KLF : ZALRELIN.Device.DataItemList<JLF, AZH>, ZYH, ICollection, IEnumerable, EHK, CHK, VGK, BHK, HWH
    {
        private ILF owner;

        private ZGK syncState;

        public KLF(ILF owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The id comes from a Random seeded with a new Guid's hash code; the new call is added to
        /// the list and returned.
        /// </summary>
        public AZH I(string number, DateTime date, TimeSpan duration, BZH type)
        {
            int id = new Random(Guid.NewGuid().GetHashCode()).Next();
            JLF call = new JLF(this.owner, id, number, date, duration, type);
            base.Add(call);
            return call;
        }

        /// <summary>
        /// Linear search by TB that returns the first match, or null when no call has that id. The
        /// enumerator is disposed on every exit path.
        /// </summary>
        public AZH OD(int id)
        {
            IEnumerator<AZH> enumerator = ((IEnumerable<AZH>)this).GetEnumerator();
            try
            {
                AZH current;
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    if (((SBI)current).TB == id)
                    {
                        return current;
                    }
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    enumerator.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the load task and starts it with IB before returning it to the caller.
        /// </summary>
        public AGK Z(SyncCompletedHandler completed, object state)
        {
            ITK task = NHB(completed, state);
            task.IB();
            return task;
        }

        internal ITK NHB(SyncCompletedHandler completed, object state)
        {
            return new ITK(VZF.I(6907), new USK(LoadFromDevice), null, completed, state);
        }

        /// <summary>
        /// Marks the list DT, then runs the EC.NHB subtask with weight 0.9. On success, it holds
        /// the list's SyncRoot while it clears the list, runs MLF, and reads RSB rows from the file
        /// at fetch.VF. Each row becomes a JLF that is added and then has AU called. result is
        /// reset after the clear, so a failed fetch or null rows leave an empty list in state DV.
        /// </summary>
        private bool LoadFromDevice(ITK task, object state)
        {
            bool result = false;
            SyncState = ZGK.DT;
            result = owner.PS.EC.NHB(task, YGK.IV, 0.9);
            if (result)
            {
                XYE connection = owner.PS.VC;
                object syncRoot = base.SyncRoot;
                Monitor.Enter(syncRoot);
                try
                {
                    base.ListClear();
                    result = false;
                    MLF fetch = new MLF(owner, false, null, null);
                    if (task.UE(fetch, null, (NHK)0, task.XF))
                    {
                        // Paired calls on key 32 bracket the read; the finally block makes the
                        // second call run even when opening or reading throws.
                        connection.I((ZALRELIN.Device.IOS.Protocols.AMDeviceResKey)32);
                        try
                        {
                            using (TSB database = VSB.EB(owner.PS.VC.I.I, fetch.VF, false))
                            {
                                IList<RSB> rows = database.AB();
                                if (rows != null)
                                {
                                    foreach (RSB row in rows)
                                    {
                                        JLF call = new JLF(owner, row);
                                        base.ListAdd(call);
                                        call.AU();
                                    }
                                    result = true;
                                }
                            }
                        }
                        finally
                        {
                            connection.Z((ZALRELIN.Device.IOS.Protocols.AMDeviceResKey)32);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
            if (result)
            {
                SyncState = ZGK.DS;
            }
            else
            {
                SyncState = ZGK.DV;
            }
            return result;
        }

        public AGK AB(SyncCompletedHandler completed, object state)
        {
            return AB(completed, null, state);
        }

        public AGK AB(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
        {
            ITK task = AF(completed, itemCompleted, state);
            owner.OHB(task);
            return task;
        }

        /// <summary>
        /// Sorts the list by date and then by id before collecting changes. A null change array
        /// yields an empty batch, which is returned unstarted.
        /// </summary>
        public ITK AF(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
        {
            RUK batch = new RUK(completed, state);
            base.ListSort(CompareByDate);
            JLF[] changes = GetChanges();
            int index = 0;
            while (index < (changes?.Length ?? 0))
            {
                JLF call = changes[index];
                batch.VF(call.AF(itemCompleted, state));
                index++;
            }
            return batch;
        }

        /// <summary>
        /// Ties on OP fall back to TB. For example, equal dates with ids 3 and 5 give -1, so the
        /// call with id 3 comes first.
        /// </summary>
        private int CompareByDate(JLF first, JLF second)
        {
            int result;
            DateTime firstDate = first.OP;
            result = firstDate.CompareTo(second.OP);
            if (result == 0)
            {
                int firstId = first.TB;
                result = firstId.CompareTo(second.TB);
            }
            return result;
        }

        public DHK BB => DHK.HV;

        public ZGK SyncState
        {
            get
            {
                return syncState;
            }
            set
            {
                syncState = value;
            }
        }

        public AHK CB
        {
            get
            {
                if (owner.PS.SC.IU.Major >= 8)
                {
                    return (AHK)3;
                }
                return (AHK)3;
            }
        }

        bool ZYH.QN(AZH call) => base.Contains(call);

        void ZYH.Clear() => base.Clear();

        bool ZYH.RN(AZH call) => Remove(call);

        void ZYH.RemoveAt(int index) => RemoveAt(index);

        AZH ZYH.get_SN(int index) => this[index];

        int VGK.SyncVersion => base.SyncVersion;
    }

    internal class LLF : RNF
    {
        private XYE connection;

        /// <summary>
        /// Empty mapping passed as the first table to the base constructor.
        /// </summary>
        private static Dictionary<string, string> NoMappings = new Dictionary<string, string>();

        private static Dictionary<string, string> PathMappings = new Dictionary<string, string>
        {
            {
                VZF.I(7268),
                VZF.I(7337)
            },
            {
                VZF.I(7390),
                VZF.I(7337)
            }
        };

        /// <summary>
        /// Adds one ir entry whose key and value depend on whether the connection's major version
        /// is 8 or higher.
        /// </summary>
        public LLF(XYE connection)
            : base(NoMappings, PathMappings, RNF.QNF.Z)
        {
            this.connection = connection;
            if (connection.I.I.Major >= 8)
            {
                ir[VZF.I(6928)] = VZF.I(7009);
            }
            else
            {
                ir[VZF.I(7104)] = VZF.I(7185);
            }
        }
    }

    internal class MLF : ITK
    {
        private ILF owner;

        private bool force;

        private Version osVersion;

        /// <summary>
        /// Builds a local path under HVF.I for this device's folder, choosing one of two file names
        /// by major version 8 or higher.
        /// </summary>
        public string VF
        {
            get
            {
                string deviceFolder = ZOK.I(HVF.I, owner.PS.VC.I, VZF.I(5221));
                string dataFolder = ZOK.I(deviceFolder, VZF.I(7459));
                string path;
                if (osVersion.Major >= 8)
                {
                    path = ZOK.I(dataFolder, VZF.I(7482));
                }
                else
                {
                    path = ZOK.I(dataFolder, VZF.I(7525));
                }
                return path;
            }
        }

        public MLF(ILF owner, bool force, SyncCompletedHandler completed, object state) : base(completed, state)
        {
            this.owner = owner;
            this.force = force;
            osVersion = owner.PS.VC.I.I;
        }

        /// <summary>
        /// When forced, a refresh always happens. When not forced, a missing file needs a refresh,
        /// and an existing file needs one only if OAG.I returns false for both its creation age and
        /// its last-write age against ten minutes. The copy runs only for major version 8 or
        /// higher. The method returns whether the file exists afterwards, regardless of the copy's
        /// own result.
        /// </summary>
        protected override bool I(object state)
        {
            bool result = force;
            string text = VF;
            FileInfo fileInfo = new FileInfo(text);
            if (!force)
            {
                if (fileInfo.Exists)
                {
                    TimeSpan maxAge = TimeSpan.FromMinutes(10.0);
                    DateTime now = DateTime.Now;
                    result = !(OAG.I(now - fileInfo.CreationTime, maxAge) || OAG.I(now - fileInfo.LastWriteTime, maxAge));
                }
                else
                {
                    result = true;
                }
            }
            if (result)
            {
                XYE connection = owner.PS.VC;
                if (osVersion.Major >= 8)
                {
                    string targetFolder = ZOK.I(HVF.I, connection.I);
                    TNF copy = new TNF(owner.PS, (ZALRELIN.Device.IOS.Protocols.AMDeviceResKey)32, targetFolder, null, WZF.I);
                    bool copied = base.UE(copy, null, (NHK)0, 1.0);
                    // FileInfo caches existence, so it is refreshed before the return value is
                    // read.
                    fileInfo.Refresh();
                }
            }
            return fileInfo.Exists;
        }
    }

    internal abstract class NLF : ZTB
    {
        public NLF(FWH item, SyncItemCompletedHandler completed, object state)
            : base(null, null, null, state, completed, item)
        {
        }

        /// <summary>
        /// Each record applies itself to an opened TSB and reports whether that succeeded.
        /// </summary>
        public abstract bool HC(TSB database);
    }

    internal class OLF : NLF, NGK
    {
        public JLF VF => DCG.I(base.VF);

        public bool LB => base.VF == (JHK)1;

        public OLF(JLF call, SyncItemCompletedHandler completed, object state)
            : base(call, completed, state)
        {
        }

        /// <summary>
        /// Succeeds when database.BB, given the call and the device's SC.RFB, reports a count above
        /// zero; the outcome is also stored in WF.
        /// </summary>
        public override bool HC(TSB database)
        {
            JLF call = VF;
            base.WF = database.BB(call, call.IGB.PS.SC.RFB) > 0;
            return base.WF;
        }
    }

    internal class PLF : NLF
    {
        private ILF owner;

        /// <summary>
        /// Created with a null item because it acts on the whole database rather than on a single
        /// call.
        /// </summary>
        public PLF(ILF owner, SyncItemCompletedHandler completed, object state)
            : base(null, completed, state)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Succeeds when database.CB() returns zero or more; the outcome is stored in WF.
        /// </summary>
        public override bool HC(TSB database)
        {
            base.WF = database.CB() >= 0;
            return base.WF;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Data.SQLite;

namespace ZALRELIN.Device.IOS.Calendars
{
    partial class ICF : QFB
    {
        /// <summary>
        /// The OBF this task writes for. Its RD and QD row collections are walked by the completion
        /// handlers, and its GZ supplies both the base context and the time zone for timed events.
        /// </summary>
        OBF calendar;

        /// <summary>
        /// Last collection passed to UF(ICollection&lt;JCF&gt;), kept so LB can pass the final task
        /// data to each item. It stays null when only single records were added, and LB then skips
        /// it.
        /// </summary>
        ICollection<JCF> tasks;
        /// <summary>
        /// Calendar records keyed by WC.
        /// </summary>
        Dictionary<int, PBF> calendars = new Dictionary<int, PBF>();
        /// <summary>
        /// Event records keyed by WC, read by both the event builder and the recurrence builder.
        /// </summary>
        Dictionary<int, SBF> entries = new Dictionary<int, SBF>();

        /// <summary>
        /// The base context is read from item.GZ.PC, so a null item throws before the body runs.
        /// </summary>
        public ICF(OBF item, BKK callback, object userData)
            : base(item.GZ.PC, callback, userData)
        {
            calendar = item;
        }

        public void UF(SBF record)
        {
            // Assigning through the indexer makes a second record with the same WC replace the
            // first instead of throwing, as Add would.
            entries[record.WC] = record;
        }

        public void UF(PBF record)
        {
            calendars[record.WC] = record;
        }

        /// <summary>
        /// The TPF test is checked first, so an item that passes both tests goes only to entries.
        /// Items that pass neither test are still kept in tasks but add no record.
        /// </summary>
        public void UF(ICollection<JCF> items)
        {
            tasks = items;
            foreach (JCF item in items)
            {
                if (TPF.I(item.UF) != null)
                {
                    UF(UOF.I(item.UF));
                }
                else if (UPF.I(item.UF) != null)
                {
                    UF(SOF.I(item.UF));
                }
            }
        }

        protected override void LB(CKK data)
        {
            // Every stored JCF gets the same data before base.LB runs.
            if (tasks != null)
            {
                foreach (JCF item in tasks)
                {
                    item.UE(data);
                }
            }

            base.LB(data);
        }

        protected override bool I(object userData)
        {
            bool success = true;

            // When AB() is false nothing is uploaded, but base.I still runs. The MFB from EB is
            // disposed once the staged upload returns.
            LFB items = base.UF;
            if (items.AB())
            {
                using (MFB item = items.EB)
                {
                    success &= UF(base.UF, item);
                }
            }

            return success && base.I(userData);
        }

        bool UF(LFB items, MFB dataItem)
        {
            bool success = true;

            // The value 5 matches the five YF calls made when entries is non-empty. With no
            // entries, only the YF after the calendar stage runs.
            base.UF = 5;

            if (calendars.Count > 0)
            {
                // Building this batch also stamps a fresh syncId into each calendar's AQ. The
                // completion handler UF(object, CKK) looks up the returned path by that key.
                ILJ batch = UF();
                PFB calendarTask = new PFB(items, dataItem.BB(batch, YNF.I(0)), new BKK(UF), DOF.I);
                success &= KE(calendarTask);
            }

            YF();

            if (entries.Count > 0)
            {
                ILJ batch = new ILJ();

                // Fills event records and stores each event's generated key in AQ.I. The event
                // completion handler VF(object, CKK) matches results by that key.
                UF(batch);
                YF();

                // Each later stage is queued only when its batch is non-empty, so an empty stage
                // adds no sub-task but still advances progress through YF.
                if (batch.Count > 0)
                {
                    PFB entryTask = new PFB(items, dataItem.BB(batch, YNF.I(0)), new BKK(VF), DOF.I);
                    success &= KE(entryTask);
                }

                YF();

                batch = new ILJ();
                VF(batch);
                if (batch.Count > 0)
                {
                    PFB recurrenceTask = new PFB(items, dataItem.BB(batch, YNF.I(0)), new BKK(WF), DOF.I);
                    success &= KE(recurrenceTask);
                }

                YF();

                batch = new ILJ();
                WF(batch);
                if (batch.Count > 0)
                {
                    PFB alarmTask = new PFB(items, dataItem.BB(batch, YNF.I(0)), new BKK(XF), DOF.I);
                    success &= KE(alarmTask);
                }

                YF();
            }

            return success;
        }

        /// <summary>
        /// Completion handler for the calendar batch. It acts only on a successful Create result
        /// that has at least three elements, and it treats element 2 as a dictionary from syncId to
        /// a path string.
        /// </summary>
        void UF(object userData, CKK task)
        {
            if (task.IB == AKK.Succeeded)
            {
                JLJ batch = task.WB as JLJ;
                if (batch != null && batch.I == KLJ.Create)
                {
                    GLJ items = batch.I;
                    if (items != null)
                    {
                        if (items.Count > 2)
                        {
                            ILJ item = items[2] as ILJ;
                            if (item != null)
                            {
                                foreach (DKH row in calendar.RD)
                                {
                                    PBF record = SOF.I(row);
                                    try
                                    {
                                        // Rows without a syncId are skipped.
                                        if (!string.IsNullOrEmpty(record.AQ.syncId))
                                        {
                                            int oldId = record.WC;
                                            string url = item.GB(record.AQ.syncId, string.Empty);
                                            if (!string.IsNullOrEmpty(url))
                                            {
                                                // The new id is the second '/'-separated segment of
                                                // the path; for example, "x/42/y" gives 42. A path
                                                // with no '/' or a non-numeric segment throws, and
                                                // the catch below logs it so the remaining rows are
                                                // still processed.
                                                int id = int.Parse(url.Split('/')[1]);
                                                record.AQ.id = id;

                                                if (calendar.QD != null && calendar.QD.Count > 0)
                                                {
                                                    // Event rows whose JQ still holds the calendar's old
                                                    // WC are moved to the new id. Each change is made
                                                    // between the RT and TT calls.
                                                    foreach (IKH entryRow in calendar.QD)
                                                    {
                                                        SBF entry = UOF.I(entryRow);
                                                        if (entry.JQ == oldId)
                                                        {
                                                            entry.RT();
                                                            entry.JQ = id;
                                                            entry.TT();
                                                        }
                                                    }
                                                }

                                                // YQ runs only for rows that received an id.
                                                record.YQ();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        OUK.I(XNF.I(5019), ex);
                                    }
                                }
                            }

                            // This runs whenever element 2 exists, even when it is not an ILJ.
                            calendar.RD.AcceptChanges();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completion handler for the event batch. It follows the same pattern as the calendar
        /// handler, but matches rows by AQ.I and writes the parsed id into the event's WC.
        /// </summary>
        void VF(object userData, CKK task)
        {
            if (task.IB == AKK.Succeeded)
            {
                JLJ batch = task.WB as JLJ;
                if (batch != null && batch.I == KLJ.Create)
                {
                    GLJ items = batch.I;
                    if (items != null)
                    {
                        if (items.Count > 2)
                        {
                            ILJ item = items[2] as ILJ;
                            if (item != null)
                            {
                                foreach (IKH row in calendar.QD)
                                {
                                    SBF entry = UOF.I(row);
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(entry.AQ.I))
                                        {
                                            string url = item.GB(entry.AQ.I, string.Empty);
                                            if (!string.IsNullOrEmpty(url))
                                            {
                                                int id = int.Parse(url.Split('/')[1]);
                                                entry.WC = id;
                                                entry.YQ();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        OUK.I(XNF.I(5019), ex);
                                    }
                                }
                            }
                        }
                    }

                    calendar.QD.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Completion handler for the recurrence batch; it does nothing with the result.
        /// </summary>
        void WF(object userData, CKK task)
        {
        }

        /// <summary>
        /// Builds one calendar record per entry in calendars, titled from GC. The generated key Z
        /// is copied into AQ.syncId before NEF.I turns the record and its BU state into the
        /// key/value pair that is added.
        /// </summary>
        ILJ UF()
        {
            ILJ batch = new ILJ();
            foreach (PBF item in calendars.Values)
            {
                CalendarRecord rto = new CalendarRecord();
                rto.title = item.GC;
                item.AQ.syncId = rto.Z;

                KeyValuePair<string, object> kvp = NEF.I(item.BU, rto, NEF.MEF.IB);
                batch.Add(kvp.Key, kvp.Value);
            }

            return batch;
        }

        void UF(ILJ batch)
        {
            // Maps each event WC to the key it was added under. A later event whose AQ.BB names an
            // event handled earlier in this loop is linked through originItemIDs; a reference to
            // an event not yet reached is left unlinked.
            Dictionary<int, string> id2uid = new Dictionary<int, string>();
            foreach (SBF entry in entries.Values)
            {
                switch (entry.BU)
                {
                    case YVD.Added:
                    case YVD.Modified:
                        CalendarEventRecord rto = new CalendarEventRecord();
                        entry.AQ.I = rto.Z;
                        rto.allday = entry.PQ ? 1 : 0;
                        rto.description = entry.BQ;
                        // Both times are converted to UTC. An end more than 100 years after the
                        // start is clamped to exactly start plus 100 years.
                        rto.startdate = entry.EQ.ToUniversalTime();
                        rto.enddate = entry.FQ.ToUniversalTime();
                        if (rto.enddate > rto.startdate.AddYears(100))
                        {
                            rto.enddate = rto.startdate.AddYears(100);
                        }
                        if (entry.PQ)
                        {
                            rto.timezone = XNF.I(5119);

                            // When an all-day span is a whole number of days, the end is pulled
                            // back one second. For example, a start of 00:00 on day 1 and an end
                            // of 00:00 on day 3 (172800 s, remainder 0) becomes an end of 23:59:59
                            // on day 2.
                            if (rto.enddate > rto.startdate)
                            {
                                TimeSpan span = rto.enddate - rto.startdate;
                                if (((int)span.TotalSeconds % (60 * 60 * 24)) == 0)
                                {
                                    rto.enddate = rto.enddate.AddSeconds(-1);
                                }
                            }
                        }
                        else
                        {
                            rto.timezone = calendar.GZ.NC.TimeZone;
                        }

                        if (entry.AQ.BB > 0)
                        {
                            if (id2uid.ContainsKey(entry.AQ.BB))
                            {
                                rto.originItemIDs = new[] { id2uid[entry.AQ.BB] };
                            }
                        }

                        rto.location = entry.CQ;
                        rto.summary = entry.GC;
                        rto.url = entry.HG;
                        // The calendar reference is formatted with the invariant culture from
                        // whatever JQ holds when the batch is built.
                        rto.calendar = new[] { string.Format(NumberFormatInfo.InvariantInfo, XNF.I(5126), entry.JQ) };

                        KeyValuePair<string, object> kvp = NEF.I(entry.BU, rto, NEF.MEF.JB);
                        batch.Add(kvp.Key, kvp.Value);

                        // The ContainsKey guard keeps Add from throwing if the same WC is seen
                        // twice.
                        if (!id2uid.ContainsKey(entry.WC))
                        {
                            id2uid.Add(entry.WC, kvp.Key);
                        }

                        break;
                    case YVD.Deleted:
                        // Deleted events send only their id, with a key built by FormatKey from
                        // WC. States other than Added, Modified and Deleted add nothing.
                        CalendarEventRecord rtx = new CalendarEventRecord();
                        rtx.I = entry.WC;
                        rtx.Z = rtx.FormatKey();

                        kvp = NEF.I(entry.BU, rtx, NEF.MEF.JB);
                        batch.Add(kvp.Key, kvp.Value);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds recurrence records only for entries whose GZ flag is set and that are not
        /// deleted. A repeat type combined with an HQ of 0 is sent with interval 1; for example,
        /// WeeklyByDay with HQ 0 gives interval 1.
        /// </summary>
        void VF(ILJ batch)
        {
            foreach (SBF entry in entries.Values)
            {
                if (entry.GZ)
                {
                    if (entry.BU != YVD.Deleted)
                    {
                        CalendarRecurrenceRecord rto = new CalendarRecurrenceRecord();
                        entry.AQ.I = rto.Z;
                        if (entry.GQ > 0 && entry.HQ == 0)
                        {
                            rto.interval = 1;
                        }
                        else
                        {
                            rto.interval = entry.HQ;
                        }

                        if (entry.GQ != CalendarEventRepeatType.None)
                        {
                            if (entry.GQ != CalendarEventRepeatType.None && rto.interval >= 0)
                            {
                                rto.frequency = TZE.Z(entry.GQ);
                                rto.owner = new[] { string.Format(NumberFormatInfo.InvariantInfo, XNF.I(4925), entry.WC) };
                                rto.until = entry.IQ;
                                // An end date that falls on the MinValue or MaxValue date means no
                                // end and is sent as null. An explicit end is clamped to 100 years
                                // after EQ.
                                if (entry.IQ.Date == DateTime.MinValue.Date || entry.IQ.Date == DateTime.MaxValue.Date)
                                {
                                    rto.until = null;
                                }

                                if (rto.until.HasValue)
                                {
                                    if (!(rto.until == null) && rto.until.GetValueOrDefault() > entry.EQ.AddYears(100))
                                    {
                                        rto.until = entry.EQ.AddYears(100);
                                    }
                                }
                                else
                                {
                                    // If there is no end and the event lasts over 10 years, the
                                    // series is limited to ten years from the start.
                                    if (entry.FQ > entry.EQ.AddYears(10))
                                    {
                                        rto.until = entry.EQ.AddYears(10);
                                    }
                                }

                                if (entry.GQ == CalendarEventRepeatType.WeeklyByDay)
                                {
                                    // Weekly-by-day records get their day fields from TZE.I and
                                    // RPF.I(5).
                                    rto.bydaydays = TZE.I;
                                    rto.bydayfreq = RPF.I(5);
                                }

                                // A record is added only when TZE.Z produced a frequency, so a
                                // repeat type with no mapping sends nothing.
                                if (!string.IsNullOrEmpty(rto.frequency))
                                {
                                    KeyValuePair<string, object> kvp = NEF.I(entry.BU, rto, NEF.MEF.MB);
                                    batch.Add(kvp.Key, kvp.Value);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

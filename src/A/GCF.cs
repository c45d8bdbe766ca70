using System;
using System.Collections.Generic;

using ZALRELIN.Device.IOS.Protocols;
using A;
using ZALRELIN.Device.IOS.Calendars;
using ZALRELIN.Device.IOS.PList.XML;

namespace A
{
    class GCF : QFB
    {
        private OBF calendarSync;
        /// <summary>
        /// Keyed by each record's I; Dictionary.Add throws if a reply repeats an id.
        /// </summary>
        private Dictionary<int, CalendarRecord> calendars = new Dictionary<int, CalendarRecord>();
        private Dictionary<int, CalendarEventRecord> events = new Dictionary<int, CalendarEventRecord>();
        /// <summary>
        /// Kept as lists because an event can have several alarms; BuildRecords searches them
        /// linearly for each event.
        /// </summary>
        private List<CalendarDisplayAlarmRecord> displayAlarms = new List<CalendarDisplayAlarmRecord>();
        private List<CalendarRecurrenceRecord> recurrences = new List<CalendarRecurrenceRecord>();

        public GCF(OBF res, BKK eh, object userState)
            : base(res.GZ.PC, eh, userState)
        {
            calendarSync = res;
        }

        protected override bool I(object state)
        {
            // Starts true and each KE result is ANDed in, so one failed query makes the result
            // false while the remaining queries still run.
            bool isOk = true;

            LFB opener = base.UF;

            // If the opener fails, no query runs, BuildRecords is skipped and true is returned.
            if (opener.AB())
            {
                using (MFB ctx = opener.EB)
                {
                    List<PFB> list = new List<PFB>(4);
                    list.Add(new PFB(opener, ctx.CB, new BKK(this.OnCalendarDataReceived), DOF.I));
                    list.Add(new PFB(opener, ctx.DB, new BKK(this.OnCalendarDataReceived), DOF.I));
                    list.Add(new PFB(opener, ctx.DB, new BKK(this.OnCalendarDataReceived), DOF.I));
                    list.Add(new PFB(opener, ctx.DB, new BKK(this.OnCalendarDataReceived), DOF.I));

                    foreach (PFB fn in list)
                    {
                        isOk &= KE(fn);
                    }
                }

                // Runs after the context is disposed, even when some queries failed, using
                // whatever the callback collected.
                BuildRecords();
            }
            return isOk;
        }

        private void BuildRecords()
        {
            foreach (CalendarRecord record in calendars.Values)
            {
                PBF record2 = new PBF(calendarSync, record);
                calendarSync.RD.ListAdd(record2);
            }

            foreach (CalendarEventRecord record in events.Values)
            {
                try
                {
                    // FindAll returns an empty list, not null, when no alarm's CalendarEventId
                    // equals this event's I.
                    List<CalendarDisplayAlarmRecord> display_alarms = displayAlarms.FindAll(delegate(CalendarDisplayAlarmRecord alm)
                    {
                        return alm.CalendarEventId == record.I;
                    });

                    // Find returns the first matching recurrence, or null when there is none.
                    CalendarRecurrenceRecord recurrence = recurrences.Find(delegate(CalendarRecurrenceRecord rem)
                    {
                        return rem.CalendarEventId == record.I;
                    });

                    CalendarRecord calendar;
                    // When the lookup fails, calendar stays null, so reading calendar.I below
                    // throws and the catch logs the exception and skips this event.
                    bool got_calendar = calendars.TryGetValue(record.CalendarId, out calendar);

                    SBF record2 = new SBF(calendarSync);
                    record2.WC = record.I;

                    // Only the value 1 counts as all-day; any other value gives false.
                    record2.PQ = record.allday == 1 ? true : false;
                    record2.BQ = record.description;
                    record2.RK = TimeSpan.Zero;
                    record2.RQ = ZALRELIN.Device.CalendarEventTransparency.OE;
                    record2.HG = record.description;
                    record2.CQ = record.location;
                    record2.MQ = ZALRELIN.Device.CalendarEventStatus.NE;
                    record2.GC = record.summary;                     
                    record2.HG = record.url;
                    record2.OQ = ZALRELIN.Device.CalendarEventVisibility.ME;

                    record2.JQ = calendar.I;
                    record2.KQ = calendar.title;

                    record2.EQ = record.startdate.ToLocalTime();
                    record2.FQ = record.enddate.ToLocalTime();

                    // recurrence related
                    if (recurrence != null)
                    {
                        if (recurrence.until.HasValue)
                        {
                            record2.IQ = recurrence.until.Value.ToLocalTime();
                        }
                    }

                    // With no recurrence, the event gets interval 1 and repeat type OE.
                    if (recurrence != null)
                    {
                        // TZE.I derives the repeat type from the recurrence's frequency, interval
                        // and by-day fields.
                        record2.GQ = TZE.I(recurrence.frequency, recurrence.interval, recurrence.bydaydays, recurrence.bydayfreq);
                        record2.HQ = recurrence.interval;
                    }
                    else
                    {
                        record2.HQ = 1;
                        record2.GQ = ZALRELIN.Device.CalendarEventRepeatType.OE;
                    }

                    // alarm related
                    if (display_alarms != null)
                    {
                        if (display_alarms.Count > 0)
                        {
                            foreach (CalendarDisplayAlarmRecord almrecord in display_alarms)
                            {
                                // Integer division truncates toward zero, then the sign is
                                // flipped: triggerduration -900 gives 15, 900 gives -15, and -90
                                // gives 1.
                                TBF calarm = new TBF(-(almrecord.triggerduration / 60));
                                calarm.WC = record.I;
                                record2.AE.Add(calarm);
                            }

                        }
                    }


                    if (record.originItemIDs != null)
                    {
                        if (record.originItemIDs.Length > 0)
                        {
                            // A first id of the form "x/42" sets SQ to 42; without a '/', or with
                            // a non-number after it, this throws and the catch skips the event.
                            record2.SQ = int.Parse(record.originItemIDs[0].Split('/')[1]);
                            // A missing original date becomes DateTime.MinValue.
                            record2.TQ = !record.originalDate.HasValue ? DateTime.MinValue :  record.originalDate.Value;
                        }
                    }


                    calendarSync.QD.ListAdd(record2);
                }
                catch (Exception e)
                {
                    // Logs the failure and continues with the next event, so one bad record does
                    // not stop the others.
                    OUK.I(e);
                }
            }

            // Called once after every ListAdd, so both collections are committed together.
            calendarSync.RD.AcceptChanges();
            calendarSync.QD.AcceptChanges();
        }


        private void OnCalendarDataReceived(object state, CKK e)
        {
            // Replies with any other IB value are ignored.
            if (e.IB == AKK.EB)
            {
                JLJ obj = e.WB as JLJ;
                if (obj != null)
                {
                    // Only replies whose tag is KLJ.PB and whose payload list has more than two
                    // elements are read. The third element holds the entry dictionary.
                    GLJ items = obj.I;
                    if (obj.I == KLJ.PB
                        && items.Count > 2)
                    {
                        ILJ body = items[2] as ILJ;
                        if (body != null)
                        {
                            NLJ bodyAccess = new NLJ();
                            foreach (KeyValuePair<string, object> entry in body)
                            {
                                // NEF.I classifies the entry; kinds not listed below are ignored.
                                NEF.MEF kind = NEF.I(entry);
                                switch (kind)
                                {
                                    case NEF.MEF.IB:
                                        CalendarRecord calendar = (CalendarRecord)bodyAccess.I((ILJ)entry.Value, typeof(CalendarRecord));
                                        // The entry key is stored in Z alongside the deserialized
                                        // fields.
                                        calendar.Z = entry.Key;
                                        calendars.Add(calendar.I, calendar);
                                        break;
                                    case NEF.MEF.JB:

                                        CalendarEventRecord calendarEvent = (CalendarEventRecord)bodyAccess.I((ILJ)entry.Value, typeof(CalendarEventRecord));
                                        calendarEvent.Z = entry.Key;
                                        events.Add(calendarEvent.I, calendarEvent);
                                        break;
                                    // Both kinds are treated as display alarms.
                                    case NEF.MEF.KB:
                                    case NEF.MEF.LB:
                                        CalendarDisplayAlarmRecord displayAlarm = (CalendarDisplayAlarmRecord)bodyAccess.I((ILJ)entry.Value, typeof(CalendarDisplayAlarmRecord));
                                        displayAlarm.Z = entry.Key;
                                        displayAlarms.Add(displayAlarm);
                                        break;
                                    case NEF.MEF.MB:
                                        CalendarRecurrenceRecord recurrence = (CalendarRecurrenceRecord)bodyAccess.I((ILJ)entry.Value, typeof(CalendarRecurrenceRecord));
                                        recurrence.Z = entry.Key;
                                        recurrences.Add(recurrence);
                                        break;
                                    default:
                                        break;
                                }

                            }
                        }
                    }
                }
            }
        }
    }
}

/*
 * Moves calendars and events between an iOS device and the device's collections FQ, which holds
 * TWV calendars, and KQ, which holds GWV events. VQV and BQV read a calendar database file through
 * KDV. PQV sends four record requests, buffers the replies in dictionaries and lists, and turns
 * them into items only after every request has run. SQV sends one clear request and empties both
 * collections when the reply allows it. XQV gathers changed items, sends calendars, events,
 * recurrences and other changes as separate batches, and rewrites local ids from the key mapping
 * in each reply.
 */
using WCP = ZALRELIN.Device.IOS.Calendars;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Database;
using ZALRELIN.Device.IOS.Protocols;
using WUL.Tasks;

namespace A
{
    internal class BQV : UWV
    {
        bool _syncDetails;

        public BQV(AWV device, bool syncDetails, SyncCompletedHandler callback, object context) : base(device, callback, context) { _syncDetails = syncDetails; }

        /// <summary>
        /// Runs up to two steps in order: the DQV step, then the LQV step. The LQV step runs only
        /// if the DQV step returned true, store.BL returned true and _syncDetails is set; otherwise
        /// result stays false.
        /// </summary>
        protected override bool I(object state)
        {
            var result = false;
            if (NB(new DQV(YV, false, null, OAV.I), null, default(IAN), 0.9))
            {
                // The store is built from the device's path YV.JU.ZW.I.I and loads into the
                // device's calendar and event collections FQ and KQ on the next line.
                var store = new KDV(YV.JU.ZW.I.I, YV);
                if (store.BL(YV.FQ, YV.KQ) && _syncDetails)
                {
                    result = NB(new LQV(YV, null, OAV.I), null, default(IAN), 0.1);
                }
            }
            return result;
        }
    }

    internal partial class VQV : YMN
    {
        AWV _device;
        string _path;

        public VQV(AWV device, string path) { _device = device; _path = path; }

        protected override bool I(object state)
        {
            return ImportFromStore();
        }

        /// <summary>
        /// Holds the Calendar resource on the device for the whole import and releases it in the
        /// finally block, so a throw from any import step still releases it. The method then
        /// returns true only when nothing threw; exceptions pass on to the caller after the
        /// release.
        /// </summary>
        private bool ImportFromStore()
        {
            _device.JU.ZW.I(AMDeviceResKey.Calendar);
            try
            {
                using (UDV store = new KDV(_device.JU.ZW.I.I, _path))
                {
                    // Calendars must be imported before events, because ImportEvents keeps only
                    // events whose calendar id is already in _device.FQ.
                    ImportCalendars(store);
                    ImportEvents(store);
                    KV(store);
                }
            }
            finally
            {
                _device.JU.ZW.Z(AMDeviceResKey.Calendar);
            }
            return true;
        }

        /// <summary>
        /// Adds one TWV per calendar record whose id is not yet in _device.FQ, so calendars already
        /// loaded, and repeated ids in the store, are skipped. A null or empty record list adds
        /// nothing and still returns true.
        /// </summary>
        private bool ImportCalendars(UDV store)
        {
            var records = store.DL();
            if (records != null && records.Count > 0)
            {
                foreach (var record in records)
                {
                    if (_device.FQ.UQ(record.id) == null)
                    {
                        var calendar = new TWV(_device);
                        calendar.QT = record;
                        _device.FQ.Add(calendar);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds an event only when its calendar (record.Z) is already present and its own id
        /// (record.DL) is not yet in _device.KQ. Events of unknown calendars and repeated event ids
        /// are dropped without notice.
        /// </summary>
        private bool ImportEvents(UDV store)
        {
            var records = store.LL();
            if (records != null && records.Count > 0)
            {
                foreach (var record in records)
                {
                    if (_device.FQ.UQ(record.Z) != null && _device.KQ.UQ(record.DL) == null)
                    {
                        var item = new GWV(_device);
                        item.QT = record;
                        _device.KQ.Add(item);
                    }
                }
            }
            return true;
        }
    }

    internal class PQV : BOL
    {
        AWV _device;
        Dictionary<int, WCP.CalendarRecord> _calendars = new Dictionary<int, WCP.CalendarRecord>();
        Dictionary<int, WCP.CalendarEventRecord> _events = new Dictionary<int, WCP.CalendarEventRecord>();
        /// <summary>
        /// Alarms and recurrence rules are kept as flat lists and matched to events by
        /// CalendarEventId in BuildItems.
        /// </summary>
        List<WCP.CalendarDisplayAlarmRecord> _alarms = new List<WCP.CalendarDisplayAlarmRecord>();
        List<WCP.CalendarRecurrenceRecord> _recurrences = new List<WCP.CalendarRecurrenceRecord>();

        public PQV(AWV device, SyncCompletedHandler callback, object context) : base(device.JU.ZW, callback, context) { _device = device; }

        protected override bool I(object state)
        {
            var result = true;
            DOL session = base.YV;
            if (((VOL)session).DL())
            {
                using (LOL connection = session.BL)
                {
                    var requests = new List<BOL.QOL>(4);
                    requests.Add(new BOL.QOL(session, connection.WL, OnRecordsReceived, OAV.I));
                    requests.Add(new BOL.QOL(session, connection.QL, OnRecordsReceived, OAV.I));
                    requests.Add(new BOL.QOL(session, connection.QL, OnRecordsReceived, OAV.I));
                    requests.Add(new BOL.QOL(session, connection.QL, OnRecordsReceived, OAV.I));
                    foreach (var request in requests)
                    {
                        result &= NB(request);
                    }
                }
                BuildItems();
            }
            return result;
        }

        /// <summary>
        /// Turns the buffered records into items: first every calendar into FQ, then every event
        /// into KQ together with its alarms and at most one recurrence rule. The changes are then
        /// accepted on both collections, so the freshly loaded items are not treated as pending
        /// edits.
        /// </summary>
        private void BuildItems()
        {
            foreach (var calendar in _calendars.Values)
            {
                _device.FQ.ListAdd(new TWV(_device, calendar));
            }

            foreach (var record in _events.Values)
            {
                try
                {
                    var alarms = _alarms.FindAll(alarm => alarm.CalendarEventId == record.I);
                    // Find returns null when no rule points at this event, which selects the
                    // non-repeating branch below.
                    var recurrence = _recurrences.Find(rule => rule.CalendarEventId == record.I);
                    WCP.CalendarRecord calendar;
                    _calendars.TryGetValue(record.CalendarId, out calendar);

                    var item = new GWV(_device);
                    item.NL = record.I;
                    // Only an allday value of exactly 1 marks the event as all-day; any other
                    // value means timed.
                    item.ZT = record.allday == 1;
                    item.BT = record.description;
                    item.FN = TimeSpan.Zero;
                    item.GT = CalendarEventTransparency.Opaque;
                    item.VT = record.location;
                    item.AT = CalendarEventStatus.Confirmed;
                    item.DW = record.summary;
                    item.RO = record.url;
                    item.HT = CalendarEventVisibility.Default;
                    item.RT = calendar.I;
                    item.MT = calendar.title;
                    item.OT = record.startdate.ToLocalTime();
                    item.PT = record.enddate.ToLocalTime();
                    // The end of the repetition (IT) is set only when the rule has an until date;
                    // otherwise IT keeps the value GWV gives it.
                    if (recurrence != null && recurrence.until.HasValue)
                    {
                        item.IT = recurrence.until.Value.ToLocalTime();
                    }
                    if (recurrence != null)
                    {
                        item.XT = CDV.I(recurrence.frequency, recurrence.interval, recurrence.bydaydays, recurrence.bydayfreq);
                        item.NT = recurrence.interval;
                    }
                    else
                    {
                        // A non-repeating event gets an interval of 1 and repeat type None.
                        item.NT = 1;
                        item.XT = CalendarEventRepeatType.None;
                    }

                    if (alarms != null && alarms.Count > 0)
                    {
                        foreach (var alarm in alarms)
                        {
                            // The trigger duration is divided by 60 and its sign flipped, so a
                            // triggerduration of -900 gives a YWV of 15.
                            var reminder = new YWV(-(alarm.triggerduration / 60));
                            reminder.NL = record.I;
                            ((ICollection<HIP>)item.VB).Add(reminder);
                        }
                    }

                    if (record.originItemIDs != null && record.originItemIDs.Length > 0)
                    {
                        // The second '/'-separated part of the first origin key is parsed as the
                        // origin event id, so a key of the form prefix/42 gives 42. A key without
                        // '/' or with a non-numeric part throws and drops this event through the
                        // catch below.
                        item.YT = int.Parse(record.originItemIDs[0].Split('/')[1]);
                        // A missing original date is stored as DateTime.MinValue.
                        item.ET = record.originalDate.HasValue ? record.originalDate.Value : DateTime.MinValue;
                    }

                    _device.KQ.ListAdd(item);
                }
                catch (Exception E)
                {
                    JKN.I(E);
                }
            }

            _device.FQ.AcceptChanges();
            _device.KQ.AcceptChanges();
        }

        /// <summary>
        /// Handles the reply to each of the four requests. Only a successful ProcessChanges reply
        /// with more than two elements is read, and element 2 holds the record dictionary. Each
        /// entry is deserialized by kind into its record type and stamped with its key in Z. Entry
        /// kinds not listed in the switch are ignored.
        /// </summary>
        private void OnRecordsReceived(object sender, SyncCompletedEventArgs e)
        {
            var response = e.SyncResult as CRX;
            if (e.Result == PRN.Success && response != null && response.I == URX.ProcessChanges && ((ArrayList)response.I).Count > 2)
            {
                var records = ((ArrayList)response.I)[2] as FRX;
                if (records == null)
                {
                    return;
                }

                var serializer = new WMX();
                foreach (var entry in records)
                {
                    switch (AVV.I(entry))
                    {
                        case AVV.JVV.SL:
                            var calendar = (WCP.CalendarRecord)serializer.I(PTV.I(entry.Value), typeof(WCP.CalendarRecord));
                            calendar.Z = entry.Key;
                            _calendars.Add(calendar.I, calendar);
                            break;
                        case AVV.JVV.XL:
                            var calendarEvent = (WCP.CalendarEventRecord)serializer.I(PTV.I(entry.Value), typeof(WCP.CalendarEventRecord));
                            calendarEvent.Z = entry.Key;
                            _events.Add(calendarEvent.I, calendarEvent);
                            break;
                        case AVV.JVV.NL:
                        // Both the NL and IL kinds are read as display alarm records.
                        case AVV.JVV.IL:
                            var alarm = (WCP.CalendarDisplayAlarmRecord)serializer.I(PTV.I(entry.Value), typeof(WCP.CalendarDisplayAlarmRecord));
                            alarm.Z = entry.Key;
                            _alarms.Add(alarm);
                            break;
                        case AVV.JVV.JL:
                            var recurrence = (WCP.CalendarRecurrenceRecord)serializer.I(PTV.I(entry.Value), typeof(WCP.CalendarRecurrenceRecord));
                            recurrence.Z = entry.Key;
                            _recurrences.Add(recurrence);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }

    internal class SQV : BOL
    {
        AWV _device;
        bool _cleared;

        public SQV(AWV device, SyncCompletedHandler callback, object context) : base(device.JU.ZW, callback, context) { _device = device; }

        /// <summary>
        /// Sends a single clear request. base.I runs only when the request succeeded and
        /// OnClearCompleted set _cleared, because &amp;&amp; short-circuits, and all three must
        /// hold for a true result.
        /// </summary>
        protected override bool I(object state)
        {
            var result = false;
            DOL session = base.YV;
            if (((VOL)session).DL())
            {
                using (LOL connection = session.BL)
                {
                    var request = new BOL.QOL(session, connection.OL, OnClearCompleted, OAV.I);
                    result = NB(request);
                }
            }
            return _cleared && result && base.I(state);
        }

        /// <summary>
        /// A reply with more than two elements never sets _cleared to true. When its third element
        /// matches the DAV.I(4954) text, _cleared is set to false; otherwise it is left as it was.
        /// A reply with two or fewer elements counts as cleared and empties both local collections.
        /// </summary>
        private void OnClearCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == PRN.Success)
            {
                var response = e.SyncResult as CRX;
                if (response != null)
                {
                    ERX reply = response.I;
                    if (reply.Count > 2)
                    {
                        if (reply[2].ToString().Equals(DAV.I(4954)))
                        {
                            _cleared = false;
                        }
                    }
                    else
                    {
                        _cleared = true;
                        _device.FQ.ListClear();
                        _device.KQ.ListClear();
                    }
                }
            }
        }
    }

    internal partial class XQV : BOL
    {
        AWV _device;
        ICollection<NQV> _items;
        /// <summary>
        /// Items to send, keyed by their NL id. Registering another item with the same id replaces
        /// the earlier one.
        /// </summary>
        Dictionary<int, TWV> _calendars = new Dictionary<int, TWV>();
        Dictionary<int, GWV> _events = new Dictionary<int, GWV>();

        public XQV(AWV device, SyncCompletedHandler callback, object context) : base(device.JU.ZW, callback, context) { _device = device; }

        public void YV(GWV item)
        {
            _events[item.NL] = item;
        }

        public void YV(TWV calendar)
        {
            _calendars[calendar.NL] = calendar;
        }

        /// <summary>
        /// Keeps the wrappers so IL can report to each of them later, and files each wrapped object
        /// by type. Objects that are neither GWV nor TWV are kept in _items but never sent.
        /// </summary>
        public void YV(ICollection<NQV> items)
        {
            _items = items;
            foreach (var entry in items)
            {
                if (entry.YV is GWV)
                {
                    YV((GWV)entry.YV);
                }
                else if (entry.YV is TWV)
                {
                    YV((TWV)entry.YV);
                }
            }
        }

        /// <summary>
        /// Passes the completion arguments to every registered wrapper before the base handler
        /// runs.
        /// </summary>
        protected override void IL(SyncCompletedEventArgs e)
        {
            if (_items != null)
            {
                foreach (var item in _items)
                {
                    item.YB(e);
                }
            }
            base.IL(e);
        }

        protected override bool I(object state)
        {
            var result = true;
            DOL session = base.YV;
            if (((VOL)session).DL())
            {
                using (LOL connection = session.BL)
                {
                    result &= SendChanges(session, connection);
                }
            }
            // base.I runs only when every batch in SendChanges succeeded.
            return result && base.I(state);
        }

        /// <summary>
        /// Sends up to four batches in a fixed order: calendars, events, recurrence rules, then
        /// whatever KV adds. The event and recurrence records are built only after the calendar
        /// request, so any calendar id rewrite OnCalendarsSent has made on item.RT by then is
        /// already in place when AddEventChanges formats the calendar key. A batch that comes out
        /// empty is not sent, and with no registered events only the calendar batch is considered.
        /// </summary>
        private bool SendChanges(DOL session, LOL connection)
        {
            var result = true;
            base.YV = 5;
            if (_calendars.Count > 0)
            {
                FRX calendarChanges = BuildCalendarChanges();
                var request = new BOL.QOL(session, connection.LL(calendarChanges, new string[0]), OnCalendarsSent, OAV.I);
                result &= NB(request);
            }
            CV();

            if (_events.Count > 0)
            {
                var eventChanges = new FRX();
                AddEventChanges(eventChanges);
                CV();
                if (eventChanges.Count > 0)
                {
                    var request = new BOL.QOL(session, connection.LL(eventChanges, new string[0]), OnEventsSent, OAV.I);
                    result &= NB(request);
                }
                CV();

                var recurrenceChanges = new FRX();
                AddRecurrenceChanges(recurrenceChanges);
                if (recurrenceChanges.Count > 0)
                {
                    var request = new BOL.QOL(session, connection.LL(recurrenceChanges, new string[0]), OnRecurrencesSent, OAV.I);
                    result &= NB(request);
                }
                CV();

                var otherChanges = new FRX();
                KV(otherChanges);
                if (otherChanges.Count > 0)
                {
                    var request = new BOL.QOL(session, connection.LL(otherChanges, new string[0]), FV, OAV.I);
                    result &= NB(request);
                }
                CV();
            }
            return result;
        }

        /// <summary>
        /// Applies the key mapping returned for new calendars. For each calendar with a syncId
        /// found in the mapping, the new numeric id is parsed from the second '/'-separated part of
        /// the key, written to QT.id, and copied into the RT of every event that pointed at the old
        /// id, between GG and YG calls. A failure on one calendar is logged and the loop moves on
        /// to the next.
        /// </summary>
        private void OnCalendarsSent(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result != PRN.Success)
            {
                return;
            }

            var response = e.SyncResult as CRX;
            if (response == null || response.I != URX.ProcessChanges)
            {
                return;
            }

            ERX reply = response.I;
            if (reply != null && reply.Count > 2)
            {
                var mapping = reply[2] as FRX;
                if (mapping != null)
                {
                    foreach (var entry in (IEnumerable<XIP>)_device.FQ)
                    {
                        var calendar = (TWV)entry;
                        try
                        {
                            // syncId is set by BuildCalendarChanges from the record key, so only
                            // calendars sent in this batch can match the mapping.
                            if (!string.IsNullOrEmpty(calendar.QT.syncId))
                            {
                                int oldId = calendar.NL;
                                string newKey = mapping.OL(calendar.QT.syncId, string.Empty);
                                if (!string.IsNullOrEmpty(newKey))
                                {
                                    int newId = int.Parse(newKey.Split('/')[1]);
                                    calendar.QT.id = newId;
                                    if (_device.KQ != null && _device.KQ.Count > 0)
                                    {
                                        foreach (var eventEntry in (IEnumerable<JIP>)_device.KQ)
                                        {
                                            var item = (GWV)eventEntry;
                                            if (item.RT == oldId)
                                            {
                                                item.GG();
                                                item.RT = newId;
                                                item.YG();
                                            }
                                        }
                                    }
                                    calendar.DH();
                                }
                            }
                        }
                        catch (Exception E)
                        {
                            JKN.I(DAV.I(5019), E);
                        }
                    }
                }
                // Changes are accepted whenever the reply has more than two elements, even if
                // element 2 was not a mapping.
                _device.FQ.AcceptChanges();
            }
        }

        /// <summary>
        /// Works like OnCalendarsSent for events: an event whose QT.I key is in the mapping gets
        /// its NL replaced by the parsed id. Here a malformed key is not caught, and changes on KQ
        /// are accepted whenever the reply is a successful ProcessChanges reply.
        /// </summary>
        private void OnEventsSent(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result != PRN.Success)
            {
                return;
            }

            var response = e.SyncResult as CRX;
            if (response == null || response.I != URX.ProcessChanges)
            {
                return;
            }

            ERX reply = response.I;
            if (reply != null && reply.Count > 2)
            {
                var mapping = reply[2] as FRX;
                if (mapping != null)
                {
                    foreach (var entry in (IEnumerable<JIP>)_device.KQ)
                    {
                        var item = (GWV)entry;
                        if (!string.IsNullOrEmpty(item.QT.I))
                        {
                            string newKey = mapping.OL(item.QT.I, string.Empty);
                            if (!string.IsNullOrEmpty(newKey))
                            {
                                item.NL = int.Parse(newKey.Split('/')[1]);
                                item.DH();
                            }
                        }
                    }
                }
            }
            _device.KQ.AcceptChanges();
        }

        private void OnRecurrencesSent(object sender, SyncCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Builds one calendar record per registered calendar, carrying only the title. The record
        /// key is stored in the calendar's QT.syncId so the mapping in the reply can be traced back
        /// to it. The change type comes from the calendar's WY state.
        /// </summary>
        private FRX BuildCalendarChanges()
        {
            var changes = new FRX();
            foreach (var calendar in _calendars.Values)
            {
                var record = new WCP.CalendarRecord();
                record.title = calendar.DW;
                calendar.QT.syncId = record.Z;
                var change = AVV.I(calendar.WY, record, AVV.JVV.SL);
                changes.Add(change.Key, change.Value);
            }
            return changes;
        }

        /// <summary>
        /// Builds records for added and modified events and bare id-only records for deleted ones.
        /// Events in any other state are skipped. keysByEventId remembers the change key of each
        /// event sent so far in this loop, so a detached occurrence can name its origin event.
        /// </summary>
        private void AddEventChanges(FRX changes)
        {
            var keysByEventId = new Dictionary<int, string>();
            foreach (var item in _events.Values)
            {
                RKQ state = item.WY;
                if (state == RKQ.Added || state == RKQ.Modified)
                {
                    var record = new WCP.CalendarEventRecord();
                    item.QT.I = record.Z;
                    record.allday = item.ZT ? 1 : 0;
                    record.description = item.BT;
                    record.startdate = item.OT.ToUniversalTime();
                    record.enddate = item.PT.ToUniversalTime();
                    // The end is capped at 100 years after the start, so an end 130 years after
                    // the start becomes start plus 100 years.
                    if (record.enddate > record.startdate.AddYears(100))
                    {
                        record.enddate = record.startdate.AddYears(100);
                    }

                    if (item.ZT)
                    {
                        record.timezone = DAV.I(5119);
                        if (record.enddate > record.startdate)
                        {
                            TimeSpan span = record.enddate - record.startdate;
                            // An all-day span that is a whole number of days has one second taken
                            // off its end. For example, a start at midnight with an end at the
                            // next midnight (86400 seconds) ends at 23:59:59 on the first day.
                            if ((int)span.TotalSeconds % 86400 == 0)
                            {
                                record.enddate = record.enddate.AddSeconds(-1);
                            }
                        }
                    }
                    else
                    {
                        record.timezone = _device.JU.AW.TimeZone;
                    }

                    // The origin link is set only when the origin event was already handled
                    // earlier in this same loop as added or modified. Otherwise the record goes
                    // out without originItemIDs.
                    if (item.QT.LL > 0 && keysByEventId.ContainsKey(item.QT.LL))
                    {
                        record.originItemIDs = new[] { keysByEventId[item.QT.LL] };
                    }

                    record.location = item.VT;
                    record.summary = item.DW;
                    record.url = item.RO;
                    record.calendar = new[] { string.Format(NumberFormatInfo.InvariantInfo, DAV.I(5126), item.RT) };

                    var change = AVV.I(item.WY, record, AVV.JVV.XL);
                    changes.Add(change.Key, change.Value);
                    if (!keysByEventId.ContainsKey(item.NL))
                    {
                        // If two events share an id, the first key recorded is kept.
                        keysByEventId.Add(item.NL, change.Key);
                    }
                }
                else if (state == RKQ.Deleted)
                {
                    // A deleted event needs only its id and the key derived from it by FormatKey.
                    var record = new WCP.CalendarEventRecord();
                    record.I = item.NL;
                    record.Z = record.FormatKey();
                    var change = AVV.I(item.WY, record, AVV.JVV.XL);
                    changes.Add(change.Key, change.Value);
                }
            }
        }

        /// <summary>
        /// Builds one recurrence record for each event whose JU is set and which is not deleted.
        /// The record key is stored in the event's QT.I, and a record is added only when a
        /// frequency could be derived from the repeat type.
        /// </summary>
        private void AddRecurrenceChanges(FRX changes)
        {
            foreach (var item in _events.Values)
            {
                if (!item.JU || item.WY == RKQ.Deleted)
                {
                    continue;
                }

                var record = new WCP.CalendarRecurrenceRecord();
                item.QT.I = record.Z;
                // A repeating event with interval 0 is sent with interval 1; otherwise the stored
                // interval is used as is.
                if (item.XT > CalendarEventRepeatType.None && item.NT == 0)
                {
                    record.interval = 1;
                }
                else
                {
                    record.interval = item.NT;
                }

                if (item.XT != CalendarEventRepeatType.None && record.interval >= 0)
                {
                    record.frequency = CDV.Z(item.XT);
                    record.owner = new[] { string.Format(NumberFormatInfo.InvariantInfo, DAV.I(4925), item.NL) };
                    record.until = item.IT;
                    // An end date on the first or last day DateTime can hold means no end, so
                    // until is cleared.
                    if (item.IT.Date == DateTime.MinValue.Date || item.IT.Date == DateTime.MaxValue.Date)
                    {
                        record.until = null;
                    }

                    if (record.until.HasValue)
                    {
                        // An until more than 100 years after the start is cut back to start plus
                        // 100 years.
                        if (record.until.Value > item.OT.AddYears(100))
                        {
                            record.until = item.OT.AddYears(100);
                        }
                    }
                    else if (item.PT > item.OT.AddYears(10))
                    {
                        // With no until and an end more than 10 years after the start, the rule is
                        // given an end one year after the start. For example, an event ending 12
                        // years after its start repeats for one year.
                        record.until = item.OT.AddYears(1);
                    }

                    if (item.XT == CalendarEventRepeatType.Weekdays)
                    {
                        // Weekday repetition also fills the by-day fields from CDV.I and GTV.I(5).
                        record.bydaydays = CDV.I;
                        record.bydayfreq = GTV.I(5);
                    }

                    if (!string.IsNullOrEmpty(record.frequency))
                    {
                        var change = AVV.I(item.WY, record, AVV.JVV.JL);
                        changes.Add(change.Key, change.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Wraps one calendar or event for XQV; XQV.YV(items) reads the wrapped object back through YV
    /// and calls YB on each wrapper when the sync completes.
    /// </summary>
    internal class NQV : KKQ
    {
        public NQV(TWV calendar, SyncItemCompletedHandler callback, object context) : base((OMN)null, null, (SyncCompletedHandler)null, context, callback, calendar) { }

        public NQV(GWV item, SyncItemCompletedHandler callback, object context) : base((OMN)null, null, (SyncCompletedHandler)null, context, callback, item) { }
    }

    /// <summary>
    /// File name and device paths used around the calendar database. The -shm and -wal entries are
    /// the SQLite shared-memory and write-ahead-log files that sit next to Calendar.sqlitedb.
    /// </summary>
    internal class IQV
    {
        public const string I = "Extras.db";
        public const string Z = "/var/mobile/";
        public const string DL = "/var/mobile/Library/";
        public const string LL = "/var/mobile/Library/Calendar/";
        public const string WL = "/../";
        public const string QL = "/../Library/Calendar/Calendar.sqlitedb";
        public const string BL = "/../Library/Calendar/Calendar.sqlitedb-shm";
        public const string VL = "/../Library/Calendar/Calendar.sqlitedb-wal";
    }
}

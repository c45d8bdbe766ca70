/*
 * Loads all calendars and events from the device through a calendar sync session. Four requests
 * are sent: one that gets all records and three acknowledgements. Every reply goes to
 * OnLoadCalendar, which deserializes the entries of the reply's third element into four
 * collections by record type. After the session closes, LoadData rebuilds the owner's Calendars
 * and Events from those collections. It joins alarms and recurrence rules to events by event id
 * and events to calendars by calendar id, then accepts the changes.
 */
namespace ZALRELIN.Device.IOS.Calendars
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ZALRELIN.Configuration;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Common;
    using ZALRELIN.Serialization;
    using ZALRELIN.Core;

    internal class CalendarLoadSyncTask : MobileSyncTask
    {
        private CalendarManager owner;
        /// <summary>
        /// Keyed by record Id; events look up their calendar here by CalendarId. Dictionary.Add
        /// throws if the same Id arrives twice.
        /// </summary>
        Dictionary<int, CalendarEntityRecord> calendarRecordList = new Dictionary<int, CalendarEntityRecord>();
        Dictionary<int, CalendarEventRecord> calendarEventRecordList = new Dictionary<int, CalendarEventRecord>();
        /// <summary>
        /// Alarm and recurrence records are kept as plain lists and searched linearly for each
        /// event.
        /// </summary>
        List<CalendarDisplayAlarmRecord> calendarDisplayAlarmRecord = new List<CalendarDisplayAlarmRecord>();
        List<CalendarRecurrenceRecord> calendarRecurrenceRecordList = new List<CalendarRecurrenceRecord>();

        public CalendarLoadSyncTask(CalendarManager owner, SyncCompletedHandler completed, object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = true;

            MobileSyncService syncService = base.SyncService;

            if (syncService.Start())
            {
                using (MobileSyncSession session = syncService.NewCalendarSession)
                {

                    List<RequestTask> tasks = new List<RequestTask>(4);

                    tasks.Add(new RequestTask(syncService,
                        session.GetAllRecordsFromDeviceRequest, OnLoadCalendar, null));

                    // The acknowledgement replies go through the same callback, so any records
                    // they carry are collected as well.
                    tasks.Add(new RequestTask(syncService,
                        session.AcknowledgeChangesFromDeviceRequest, OnLoadCalendar, null));

                    tasks.Add(new RequestTask(syncService,
                         session.AcknowledgeChangesFromDeviceRequest, OnLoadCalendar, null));

                    tasks.Add(new RequestTask(syncService,
                        session.AcknowledgeChangesFromDeviceRequest, OnLoadCalendar, null));
              

                    foreach (RequestTask task in tasks)
                    {
                        // &= still runs every request after a failure; result ends true only when
                        // all four succeeded.
                        result &= ExecuteTask(task);
                    }
                    
                }
                // Runs even if some requests failed, so whatever was collected replaces the
                // current lists.
                LoadData();
            }

            return result;
        }

        private void LoadData()
        {
            // Clearing first leaves the lists holding only what this load produced.
            owner.Calendars.ListClear();
            owner.Events.ListClear();

            foreach (CalendarEntityRecord record in calendarRecordList.Values)
            {
                // create calendar entity                 
                Calendar calendar = new Calendar(owner, record);
                owner.Calendars.ListAdd(calendar);
            }

            // Each event is built inside its own try, so one bad record is logged and skipped
            // without stopping the rest.
            foreach (CalendarEventRecord record in calendarEventRecordList.Values)
            {
                try
                {
                    // Collects every display or audio alarm for this event, while Find returns the
                    // first matching recurrence rule or null.
                    List<CalendarDisplayAlarmRecord> displayAlarms = calendarDisplayAlarmRecord.FindAll(delegate(CalendarDisplayAlarmRecord t)
                    {
                        return t.CalendarEventId == record.Id;
                    });
                    CalendarRecurrenceRecord reCurrenceRecord = calendarRecurrenceRecordList.Find(delegate(CalendarRecurrenceRecord t)
                    {
                        return t.CalendarEventId == record.Id;
                    });

                    CalendarEntityRecord calendarEntity;
                    // If CalendarId is not in calendarRecordList, calendarEntity keeps its default
                    // value. When that is null, the reads of Id and title below throw and the
                    // catch skips the event.
                    calendarRecordList.TryGetValue(record.CalendarId, out calendarEntity);
                    CalendarEvent calendarEvent = new CalendarEvent(owner);
                    calendarEvent.Id = record.Id;
                    // Only a stored value of 1 means all-day; any other value is false.
                    calendarEvent.AllDay = record.allday == 1 ? true : false;
                    calendarEvent.Description = record.description;
                    calendarEvent.Duration = TimeSpan.Zero;
                    calendarEvent.IsTransparency = CalendarEventTransparency.Busy;
                    calendarEvent.Notes = record.description;
                    calendarEvent.Place = record.location;
                    calendarEvent.Status = CalendarEventStatus.Confirmed;
                    calendarEvent.Title = record.summary;
                    calendarEvent.Notes = record.url;
                    calendarEvent.Visibility = CalendarEventVisibility.Public;
                    calendarEvent.CalendarId = calendarEntity.Id;
                    calendarEvent.CalendarName = calendarEntity.title;
                    // DateTime.ToLocalTime treats Utc and Unspecified values as UTC and leaves
                    // Local values unchanged.
                    calendarEvent.StartTime = record.startdate.ToLocalTime();
                    calendarEvent.EndTime = record.enddate.ToLocalTime();
                    // until is optional; RepeatUntilTime is set only when the rule has one.
                    if (reCurrenceRecord != null && reCurrenceRecord.until != null)
                    {
                        calendarEvent.RepeatUntilTime = reCurrenceRecord.until.Value.ToLocalTime();
                    }
                    
                    if (reCurrenceRecord != null)
                    {
                        calendarEvent.Repeat = CalendarCommon.GetCalendarEventRepeatType(reCurrenceRecord.frequency, reCurrenceRecord.interval, reCurrenceRecord.bydaydays,reCurrenceRecord.bydayfreq);
                        calendarEvent.Interval = reCurrenceRecord.interval;
                    }
                    else
                    {
                        // Events without a recurrence rule get no repeat and an interval of 1.
                        calendarEvent.Interval = 1;
                        calendarEvent.Repeat = CalendarEventRepeatType.None;
                    }
                  
                    //set ReminderMinute 
                    if (displayAlarms != null && displayAlarms.Count > 0)
                    {
                        foreach (CalendarDisplayAlarmRecord t in displayAlarms)
                        {
                            // The trigger duration is negated after dividing by 60, so a value of
                            // -900 gives a reminder of 15.
                            CalendarReminderItem reminderItem = new CalendarReminderItem(0 - t.triggerduration / 60);
                            // Every reminder takes the event's Id.
                            reminderItem.Id = record.Id;
                            calendarEvent.Reminders.Add(reminderItem);
                        }
                    }

                    if (record.originItemIDs != null && record.originItemIDs.Length > 0)
                    {
                        // Takes the part after the first '/' of the first origin id, so "a/42"
                        // gives 42. A value without '/' or with a non-numeric part throws, and the
                        // event is skipped by the catch.
                        calendarEvent.OriginID = int.Parse(record.originItemIDs[0].Split(new char[] { '/' })[1]);
                        // A missing original date becomes DateTime.MinValue.
                        calendarEvent.OriginDate = (record.originalDate != null) ? record.originalDate.Value : DateTime.MinValue;
                    }

                    owner.Events.ListAdd(calendarEvent);
                }
                catch (Exception e)
                {
                    Loger.Write(e);
                }
            }
            // Both lists are accepted only after every record has been added.
            owner.Calendars.AcceptChanges();
            owner.Events.AcceptChanges();
        }

        private void OnLoadCalendar(object sender, SyncCompletedEventArgs e)
        {
            NSPropertyList plist = (NSPropertyList)e.SyncResult;
            // Only a successful array reply with more than two elements is used; its third element
            // must be a dictionary of records keyed by record key.
            if (e.Result == SyncResult.OK && plist != null && plist.ContectType == NSDataType.Array)
            {
                ArrayList array = plist.ContentArray;
                if (array.Count > 2)
                {
                    NSDictionary dict = array[2] as NSDictionary;
                    if (dict != null)
                    {
                        PListSerializer pSer = new PListSerializer();
                        foreach (KeyValuePair<string, object> item in dict)
                        {
                            // Entry types outside the four cases below fall through the switch and
                            // are ignored.
                            RecordEntity.EntityType itemType = RecordEntity.GetEntityType(item);
                            switch (itemType)
                            {
                                case RecordEntity.EntityType.Calendar:
                                    CalendarEntityRecord calendarEntityRecord = (CalendarEntityRecord)pSer.
                                            Deserialize((NSDictionary)item.Value, typeof(CalendarEntityRecord));
                                    calendarEntityRecord.Key = item.Key;
                                    // Each deserialized record keeps its dictionary key in Key
                                    // before it is stored.
                                    calendarRecordList.Add(calendarEntityRecord.Id, calendarEntityRecord);
                                    break;
                                case RecordEntity.EntityType.Event:
                                    CalendarEventRecord calendarEventRecord = (CalendarEventRecord)pSer.
                                        Deserialize((NSDictionary)item.Value, typeof(CalendarEventRecord));
                                    calendarEventRecord.Key = item.Key;
                                    calendarEventRecordList.Add(calendarEventRecord.Id, calendarEventRecord);
                                    break;
                                case RecordEntity.EntityType.DisplayAlarm:
                                case RecordEntity.EntityType.AudioAlarm:
                                    CalendarDisplayAlarmRecord tempdisplayAlarm = (CalendarDisplayAlarmRecord)pSer.
                                        Deserialize((NSDictionary)item.Value, typeof(CalendarDisplayAlarmRecord));
                                    tempdisplayAlarm.Key = item.Key;
                                    calendarDisplayAlarmRecord.Add(tempdisplayAlarm);
                                    break;
                                case RecordEntity.EntityType.Recurrence:
                                    CalendarRecurrenceRecord tempreCurrenceRecord = (CalendarRecurrenceRecord)pSer.
                                        Deserialize((NSDictionary)item.Value, typeof(CalendarRecurrenceRecord));
                                    tempreCurrenceRecord.Key = item.Key;
                                    calendarRecurrenceRecordList.Add(tempreCurrenceRecord);
                                    break;

                            }

                        }
                    }
                }
            }
        }

    }
}

/*
 * Saves pending calendar and event changes to the phone through a mobile sync session. AddTasks
 * files CalendarSaveTask items into calendars and events keyed by Id. OnWork then starts the sync
 * service, opens a calendar session and sends up to four process-changes requests in a fixed
 * order: calendars, events, recurrences, alarms. Each batch is an NSDictionary of records built
 * from the items, and created or changed items note their record's key in their own Record. The
 * calendar, event and alarm handlers read the phone's reply, which maps those keys to phone keys
 * such as "2/35", rewrite local Ids and calendar links, and call AcceptChanges. OnCompleted
 * reports the overall result to every save task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;


using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Contacts;
using ZALRELIN.Serialization;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Calendars
{
    /// <summary>
    /// Items must be added through AddTasks, AddEventItem or AddCalendarItem before the work runs,
    /// because OnWork only reads the two dictionaries.
    /// </summary>
    class CalendarSaveSyncTask : MobileSyncTask
    {
        private CalendarManager owner;
        /// <summary>
        /// Both dictionaries are keyed by Id: adding a second item with the same Id replaces the
        /// first, so each Id produces at most one record per batch.
        /// </summary>
        private Dictionary<int, Calendar> calendars = new Dictionary<int, Calendar>();
        private Dictionary<int, CalendarEvent> calendarEvents = new Dictionary<int, CalendarEvent>();
        #region SyncTaskBase members
        /// <summary>
        /// Kept so OnCompleted can notify every task, including tasks whose item is neither a
        /// Calendar nor a CalendarEvent and so adds no record.
        /// </summary>
        private ICollection<CalendarSaveTask> saveTasks;

        public CalendarSaveSyncTask(CalendarManager owner, SyncCompletedHandler completed, object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
        }



        public void AddEventItem(CalendarEvent item)
        {
            calendarEvents[item.Id] = item;
        }

        public void AddCalendarItem(Calendar item)
        {
            calendars[item.Id] = item;
        }



        /// <summary>
        /// Replaces any earlier task collection but adds to the dictionaries. Items from an earlier
        /// call are therefore still sent, while only the latest tasks are notified.
        /// </summary>
        public void AddTasks(ICollection<CalendarSaveTask> tasks)
        {
            this.saveTasks = tasks;
            foreach (CalendarSaveTask task in tasks)
            {
                if (task.DataItem is CalendarEvent)
                {
                    this.AddEventItem((CalendarEvent)task.DataItem);
                }
                else if (task.DataItem is Calendar)
                {
                    this.AddCalendarItem((Calendar)task.DataItem);
                }
            }
        }

        /// <summary>
        /// Each save task learns the overall result before the base class raises its own
        /// completion. When AddTasks was never called, only the base runs.
        /// </summary>
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            if (saveTasks != null)
            {
                foreach (CalendarSaveTask task in saveTasks)
                {
                    task.FireCompleted(e);
                }
            }

            base.OnCompleted(e);
        }
        #endregion

        #region Sync Operation

        #region WorkTask Sync Entry Point
        /// <summary>
        /// If the sync service does not start, nothing is sent and false is returned.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            using (MobileSyncService syncService = SyncService)
            {
                if (syncService.Start())
                {
                    using (MobileSyncSession session = syncService.NewCalendarSession)
                    {
                        result = this.SyncSaveCalendar(SyncService, session);
                    }
                }
            }

            // The && skips base.OnWork whenever the save steps failed or never ran.
            return result && base.OnWork(workUserState);
        }

        bool SyncSaveCalendar(MobileSyncService syncService, MobileSyncSession session)
        {
            // result starts true and is ANDed with each batch's outcome, so one failed batch makes
            // the whole save false while later batches are still sent. Progress has five steps:
            // one after calendars and four in the event branch. With no events, only the first
            // IncStep is reached.
            bool result = true;


            // total 5 steps
            this.StepCount = 5;

            //sync calendar
            if (calendars.Count > 0)
            {
                // Calendars go first so OnSaveCalendar can move events in owner.Events onto the
                // phone's calendar ids; BuildCalendarEvent later writes each event's calendar as
                // "1/{CalendarId}".
                NSDictionary entities = this.BuildCalendar();
                RequestTask task = new RequestTask(syncService, session.GetProcessChangesMessage(entities), new SyncCompletedHandler(this.OnSaveCalendar), null);
                result &= this.ExecuteTask(task);
            }

            // step 1
            this.IncStep();

            //load calendar event entities
            if (calendarEvents.Count > 0)
            {
                // BuildCalendarEvent fills this dictionary and stores each created or modified
                // event's key in evt.Record.SyncId, which OnSaveCalendarEvent uses to match the
                // reply.
                NSDictionary eventEntities = new NSDictionary();
                BuildCalendarEvent(eventEntities);

                // step 2
                this.IncStep();


                // Empty when no event is Created, Modified or Deleted; in that case no event
                // request is made.
                if (eventEntities.Count > 0)
                {
                    //sync calendar events
                    RequestTask task = new RequestTask(
                        syncService,
                        session.GetProcessChangesMessage(eventEntities),
                        new SyncCompletedHandler(this.OnSaveCalendarEvent),
                        null
                        );
                    result &= this.ExecuteTask(task);
                }

                // step 3
                this.IncStep();

                // Built after the event batch has been executed. Each recurrence points at its
                // event as "2/{evt.Id}".
                NSDictionary recurrenceEntities = new NSDictionary();
                BuildRecurrence(recurrenceEntities);
                if (recurrenceEntities.Count > 0)
                {
                    //sync calendar event recurrence
                    RequestTask task = new RequestTask(
                        syncService,
                        session.GetProcessChangesMessage(recurrenceEntities),
                        new SyncCompletedHandler(this.OnSaveRecurrence),
                        null
                        );
                    result &= this.ExecuteTask(task);
                }

                // step 4
                this.IncStep();

                // Alarms are built last. BuildAlert adds only the reminders for which SetEntity
                // returns a key.
                NSDictionary alertEntities = new NSDictionary();
                BuildAlert(alertEntities);
                if (alertEntities.Count > 0)
                {
                    //sync calendar event alert
                    RequestTask task = new RequestTask(
                        syncService,
                        session.GetProcessChangesMessage(alertEntities),
                        new SyncCompletedHandler(this.OnSaveAlert),
                        null
                        );
                    result &= this.ExecuteTask(task);
                }

                // step 5
                this.IncStep();
            }

            // With no calendars and no events, no request is made and true is returned.
            return result;
        }
        #endregion

        #region OnEntitySync
        /// <summary>
        /// Handles the reply to the calendar batch. Only a successful reply is used, and its
        /// content must be an array of at least three entries whose third entry is a dictionary.
        /// That dictionary maps each sent sync key to the phone's key, such as "1/12". Any other
        /// reply leaves every calendar unchanged.
        /// </summary>
        void OnSaveCalendar(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                NSPropertyList plist = e.SyncResult as NSPropertyList;
                if (plist != null && plist.ContectType == NSDataType.ARRAY)
                {
                    NSArray arry = plist.ContentArray;

                    if (arry != null && arry.Count > 2)
                    {
                        NSDictionary dic = arry[2] as NSDictionary;

                        if (dic != null)
                        {
                            // Walks every calendar of the manager, not only this task's. A
                            // calendar with no syncId, or whose syncId has no entry in the reply,
                            // is left as it is.
                            foreach (Calendar cal in owner.Calendars)
                            {
                                try
                                {
                                    if (!string.IsNullOrEmpty(cal.Record.syncId))
                                    {
                                        int oldIdent = cal.Id;
                                        string caldavId = dic.TryGetValue(cal.Record.syncId, string.Empty);
                                        if (!string.IsNullOrEmpty(caldavId))
                                        {
                                            // For "1/12" the new id is 12. A value without a slash
                                            // throws; the catch below logs it and skips only that
                                            // calendar.
                                            int newIdent = int.Parse(caldavId.Split('/')[1]);
                                            cal.Record.id = newIdent;

                                            // Events that still carry the old calendar id, say 3,
                                            // are moved to 12 inside BeginEdit/EndEdit.
                                            if (owner.Events != null && owner.Events.Count > 0)
                                            {
                                                for (int i = owner.Events.Count - 1; i >= 0; i--)
                                                {
                                                    ICalendarEvent evt = owner.Events[i];
                                                    if (evt.CalendarId == oldIdent)
                                                    {
                                                        evt.BeginEdit();
                                                        evt.CalendarId = newIdent;
                                                        evt.EndEdit();
                                                    }
                                                }
                                            }

                                            // 同步主键
                                            cal.AcceptChanges();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Loger.WriteLine("Remap new calendar Error: ", ex);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A malformed phone ID or an event that is not a CalendarEvent is logged and skipped, so
        /// the remaining events are still remapped.
        /// </summary>
        void OnSaveCalendarEvent(object sender, SyncCompletedEventArgs e)
        {
            // Reads the reply with the same layout checks as OnSaveCalendar.
            if (e.Result == SyncResult.Success)
            {
                NSPropertyList plist = e.SyncResult as NSPropertyList;
                if (plist != null && plist.ContectType == NSDataType.ARRAY)
                {
                    NSArray arry = plist.ContentArray;

                    if (arry != null && arry.Count > 2)
                    {
                        NSDictionary dic = arry[2] as NSDictionary;

                        if (dic != null)
                        {
                            //需要从后向前枚举，因为保存时进行了Compact操作，原保存事件可能失去意义而不进行保存
                            for (int i = owner.Events.Count - 1; i >= 0; i--)
                            {
                                try
                                {
                                    CalendarEvent evt = (CalendarEvent)owner.Events[i];

                                    if (!string.IsNullOrEmpty(evt.Record.SyncId))
                                    {
                                        string caldavId = dic.TryGetValue(evt.Record.SyncId, string.Empty);
                                        if (!string.IsNullOrEmpty(caldavId))
                                        {
                                            // A reply value of "2/35" sets the event's Id to 35.
                                            // Events whose SyncId is missing from the reply keep
                                            // their Id and their pending changes.
                                            int newIdent = int.Parse(caldavId.Split('/')[1]);
                                            evt.Id = newIdent;

                                            // 同步主键
                                            evt.AcceptChanges();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Loger.WriteLine("Remap new event Error: ", ex);
                                }
                            }
                        }
                    }
                }
            }
        }

        void OnSaveRecurrence(object sender, SyncCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Works from the reply entries rather than from the reminders. Each key is looked up among
        /// the reminders of owner.Events, last event first, and the first reminder whose SyncId
        /// matches takes the new id and accepts its changes.
        /// </summary>
        void OnSaveAlert(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                NSPropertyList plist = e.SyncResult as NSPropertyList;
                if (plist != null && plist.ContectType == NSDataType.ARRAY)
                {
                    NSArray arry = plist.ContentArray;

                    if (arry != null && arry.Count > 2)
                    {
                        NSDictionary dic = arry[2] as NSDictionary;

                        if (dic != null)
                        {
                            foreach (KeyValuePair<string, object> kvp in dic)
                            {
                                try
                                {
                                    // Parsed before the search, so a value without a slash, or
                                    // with a non-numeric id, is logged and that entry is skipped.
                                    int newId = int.Parse(kvp.Value.ToString().Split('/')[1]);

                                    // done lets a match in the inner loop also end the outer loop
                                    // over events. An entry that matches no reminder changes
                                    // nothing.
                                    bool done = false;

                                    for (int i = owner.Events.Count - 1; i >= 0; i--)
                                    {
                                        foreach (CalendarReminderItem rmdr in owner.Events[i].Reminders)
                                        {
                                            if (rmdr.Record.SyncId == kvp.Key)
                                            {
                                                done = true;
                                                rmdr.Id = newId;
                                                rmdr.AcceptChanges();
                                                break;
                                            }
                                        }

                                        if (done)
                                        {
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Loger.WriteLine("Remap new alert Error: ", ex);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Builds one record per pending calendar, carrying only its title. The record's Key is
        /// stored in cal.Record.syncId before SetEntity is called; this is the key OnSaveCalendar
        /// later looks up in the reply.
        /// </summary>
        private NSDictionary BuildCalendar()
        {
            NSDictionary entities = new NSDictionary();

            foreach (Calendar cal in this.calendars.Values)
            {
                CalendarEntityRecord record = new CalendarEntityRecord();
                record.title = cal.Title;
                cal.Record.syncId = record.Key;
                KeyValuePair<string, object> kvp = RecordEntity.SetEntity(cal.ItemState, record, RecordEntity.EntityType.Calendar);
                entities.Add(kvp.Key, kvp.Value);
            }

            return entities;
        }

        /// <summary>
        /// Created and Modified events get a full record, Deleted events get a bare "2/{Id}" key,
        /// and events in any other state are skipped. Each full record's key is stored in
        /// evt.Record.SyncId for OnSaveCalendarEvent.
        /// </summary>
        private void BuildCalendarEvent(NSDictionary entities)
        {
            // key:   int        event.Id
            // value: string     saveid(syncid)
            Dictionary<int, string> saveIds = new Dictionary<int, string>();

            foreach (CalendarEvent evt in this.calendarEvents.Values)
            {
                switch (evt.ItemState)
                {
                    case DataItemState.Created:
                    case DataItemState.Modified:
                            CalendarEventRecord record = new CalendarEventRecord();
                            if (evt.ItemState == DataItemState.Modified)
                            {
                                // A changed event is sent under its phone key ("2/35"), so the
                                // phone replaces it rather than adding a copy.
                                record.Id = evt.Id;
                                record.Key = record.FormatKey();
                            }
                            evt.Record.SyncId = record.Key;
                            record.allday = evt.AllDay ? 1 : 0;
                            record.description = evt.Description;
                            // Timed events go out as UTC using ToUniversalTime.
                            record.startdate = evt.StartTime.ToUniversalTime();
                            record.enddate = evt.EndTime.ToUniversalTime();
                            //for ios，以为分类型延后100年(36500天)
                            if (record.enddate > record.startdate.AddYears(100))
                            {
                                // An event longer than 100 years is cut to end exactly 100 years
                                // after its start.
                                record.enddate = record.startdate.AddYears(100);
                            }

                            if (evt.AllDay)
                            {
                                record.timezone = owner.Device.DeviceInfo.TimeZone;
                                if (record.enddate > record.startdate)
                                {
                                    //判断秒数是否被整除（86400 = 3600 * 24）
                                    if ((int)(record.enddate - record.startdate).TotalSeconds % 86400 == 0)
                                    {
                                        record.enddate = record.enddate.AddSeconds(-1); //结束时间减1秒
                                    }
                                }

                                // All-day times are resent with their local ticks marked as UTC.
                                // This drops the earlier UTC conversion, the 100-year cap and the
                                // second taken off above.
                                record.startdate = new DateTime(evt.StartTime.Ticks, DateTimeKind.Utc);
                                record.enddate = new DateTime(evt.EndTime.Ticks, DateTimeKind.Utc);

                                // This check runs again on the raw times. A span of 86400 s (one
                                // day) becomes 86399 s and 172800 s becomes 172799 s, while 90000
                                // s is kept. Equal or reversed times are left alone.
                                if (record.enddate > record.startdate)
                                {
                                    //判断秒数是否被整除（86400 = 3600 * 24）
                                    if ((int)(record.enddate - record.startdate).TotalSeconds % 86400 == 0)
                                    {
                                        record.enddate = record.enddate.AddSeconds(-1); //结束时间减1秒
                                    }
                                }

                                //  全天事件，从0点00分00秒开始，至次日0点0分0秒结束
                                record.timezone = "GMT";
                            }
                            else
                            {
                                // Timed events carry the device's own time zone name.
                                record.timezone = owner.Device.DeviceInfo.TimeZone; 
                            }

                            // A child event is linked to its main event only when the main event's
                            // key was recorded earlier in this loop. Deleted events are never
                            // recorded, so a child of a deleted event gets no originItemIDs.
                            if (evt.Record.OriginID > 0 && saveIds.ContainsKey(evt.Record.OriginID))
                            {
                                record.originItemIDs = new string[] { saveIds[evt.Record.OriginID] };
                            }

                            record.location = evt.Place;
                            record.summary = evt.Title;
                            record.url = evt.Notes;
                            // Written directly in the "1/{CalendarId}" form, the same form
                            // CalendarEventRecord.CalendarId's setter produces.
                            record.calendar = new string[] { string.Format(NumberFormatInfo.InvariantInfo, "1/{0}", evt.CalendarId) };

                            // kvp.Key is what saveIds stores below, so child events point at the
                            // key actually used in this request.
                            KeyValuePair<string, object> kvp = RecordEntity.SetEntity(evt.ItemState, record, RecordEntity.EntityType.Event);
                            entities.Add(kvp.Key, kvp.Value);

                            if (saveIds.ContainsKey(evt.Id))
                            {
                                continue;
                            }

                            //记录事件与保存ID的关系，用于关联事件和种子事件
                            saveIds.Add(evt.Id, kvp.Key);
                        break;
                    case DataItemState.Deleted:
                            // A deletion sends only the phone key (for id 35, "2/35") with no
                            // other fields, and it does not set evt.Record.SyncId.
                            CalendarEventRecord record2 = new CalendarEventRecord();
                            record2.Id = evt.Id;
                            record2.Key = record2.FormatKey();
                            kvp = RecordEntity.SetEntity(evt.ItemState, record2, RecordEntity.EntityType.Event);
                            entities.Add(kvp.Key, kvp.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// For each existing event that is not Deleted, adds a recurrence record when the event
        /// repeats. Non-repeating events and events with a negative interval add nothing.
        /// </summary>
        private void BuildRecurrence(NSDictionary entities)
        {
            foreach (CalendarEvent evt in this.calendarEvents.Values)
            {
                if (evt.ItemExists && evt.ItemState != DataItemState.Deleted)
                {
                    CalendarRecurrenceRecord record = new CalendarRecurrenceRecord();
                    evt.Record.SyncId = record.Key;

                    // A repeating event with Interval 0 is sent with interval 1. A non-repeating
                    // event keeps its Interval and is then skipped.
                    if ((int)evt.Repeat > 0 && evt.Interval == 0)
                    {
                        record.interval = 1;
                    }
                    else
                    {
                        record.interval = evt.Interval;
                    }

                    //0：非重复事件,跳过,其他重复事件进行处理
                    if (evt.Repeat != CalendarEventRepeatType.None && record.interval >= 0)
                    {
                        record.frequency = CalendarCommon.GetCalendarEventRepeatString(evt.Repeat);
                        record.owner = new string[] { string.Format(NumberFormatInfo.InvariantInfo, "2/{0}", evt.Id) };
                        record.until = evt.RepeatUntilTime;

                        //客户端通过特定的时间来判断是否永久重复，所以也进行特定的时间赋值，但是这里将错误的或空的时间往后延长至10年
                        if (record.until == null || record.until.Value.Date == DateTime.MinValue.Date || record.until.Value.Date == DateTime.MaxValue.Date)
                        {
                            record.until = null;
                        }

                        //截止时间超年后10年,截止时间设置为100年后（因为客户端是365*100后视为永久重复）
                        if (record.until != null && record.until > evt.StartTime.AddYears(100))
                        {
                            // For example, an until 150 years past the start is cut to 100 years
                            // past it.
                            record.until = evt.StartTime.AddYears(100);
                        }
                        else if (record.until == null && evt.EndTime > evt.StartTime.AddYears(10))
                        {
                            // When there is no until, only an event whose end lies more than 10
                            // years past its start gets an until of start plus 10 years; otherwise
                            // until stays null.
                            record.until = evt.StartTime.AddYears(10);
                        }

                        if (evt.Repeat == CalendarEventRepeatType.Weekday)
                        {
                            // Weekday repeats list the working days from CalendarCommon, and new
                            // int[5] gives a bydayfreq of five zeros.
                            record.bydaydays = CalendarCommon.WORKINGDAYS;
                            record.bydayfreq = new int[5];
                        }

                        // The record is dropped when CalendarCommon returns no frequency string
                        // for the repeat type.
                        if (!string.IsNullOrEmpty(record.frequency))
                        {
                            KeyValuePair<string, object> kvp = RecordEntity.SetEntity(evt.ItemState, record, RecordEntity.EntityType.Recurrence);
                            entities.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each existing, non-Deleted event with a reminder list, builds one alarm per
        /// reminder, each owned by "2/{evt.Id}".
        /// </summary>
        private void BuildAlert(NSDictionary entities)
        {
            foreach (CalendarEvent evt in this.calendarEvents.Values)
            {
                //有提醒变化关系时：如果当前事件存在和有提醒列表都进行提醒处理,4.3以后的设备依赖数据库中的主键进行删除
                if (evt.ItemExists && evt.ItemState != DataItemState.Deleted && evt.Reminders != null && evt.Reminders.Count >= 0)
                {
                    foreach (CalendarReminderItem alerm in evt.Reminders)
                    {
                        CalendarDisplayAlarmRecord record = new CalendarDisplayAlarmRecord();
                        // The state is taken before the sync key is noted in the record, which
                        // would make an unchanged reminder look modified.
                        DataItemState state = alerm.ItemState;
                        alerm.Record.SyncId = record.Key;
                        record.owner = new string[] { string.Format(NumberFormatInfo.InvariantInfo, "2/{0}", evt.Id) };
                        // The minutes are negated, so Minutes = 15 gives a triggerduration of -15.
                        record.triggerduration = 0 - (int)alerm.Minutes;
                        KeyValuePair<string, object> kvp = RecordEntity.SetEntity(state, record, RecordEntity.EntityType.DisplayAlarm);
                        // An unchanged reminder is already on the phone (no key comes back).
                        if (kvp.Key != null)
                        {
                            entities.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
        }
    }
}

using System;
using System.Collections;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// mobilesync memo service for pc info.
    /// mainly for contact.
    /// for other info use resyncd
    /// </summary>
    public class MobileSyncService : Service
    {
        public const string ContactsDataClass = "com.apple.Contacts";

        public const string ServiceName = "com.apple.mobilesync";
        protected int versionOk = 100;

        MobileSyncSession curSession;
        MobileSyncSession _calendarSession;

        public MobileSyncService(AMDevice device)
            : this(device, ServiceName)
        {
        }

        public MobileSyncService(AMDevice device, string serviceName)
            : base(device, serviceName)
        {
            this.WriteLog = true;
        }

        protected override void OnStarted()
        {
            base.OnStarted();
            bool ret = Started;
            if (ret = ReceiveBinaryPacket("DLMessageVersionExchange"))
            {
                ret = SendBinaryPacket("DLMessageVersionExchange",
                    "DLVersionsOk",
                    versionOk) && ReceiveBinaryPacket("DLMessageDeviceReady");
            }

            if (!ret)
            {
                Stop();
            }
        }

        protected bool Start(Session session, NSPropertyList arguments)
        {
            NSPropertyList b = new NSPropertyList(new NSDictionary());
            b.ContentDict.Add("UnlockEscrowBag", true);
            return OpenMobileSync(session) && base.Start(session, b);
        }

        public override bool Start(Session session)
        {
            return OpenMobileSync(session) && base.Start(session);
        }

        public bool ReceiveBinaryPacket(string expectPacketName)
        {
            NSPropertyList dict;
            bool ret = ReceiveBinaryPacket(out dict);
            return ret
                && dict.ContectType == NSDataType.Array
                && string.Equals(((ArrayList)dict.ContentArray)[0].ToString(), expectPacketName);
        }


        bool OpenMobileSync(Session session)
        {
            bool ret = true;
            //* Check Com.apple.mobile.tethered_sync, Contacts if DisableTethered is false.
            NSDictionary contactsSync = session.GetDictValue("com.apple.mobile.tethered_sync", "Contacts");
            if (contactsSync != null)
            {
                ret = !contactsSync.TryGetValue("DisableTethered", false);
                if (!ret)
                {
                    //* if so try do enable it or give up.
                    contactsSync["DisableTethered"] = false;
                    ret = session.SetValue("com.apple.mobile.tethered_sync", "Contacts", contactsSync);
                }
            }
            return ret;
        }

        public override void Stop()
        {
#if TRACE
            try
            {
#endif
                if (Started)
                {
                    MobileSyncSession session = curSession;
                    if (session != null)
                    {
                        if (session.Started)
                        {
                            session.Cancel("Stop");
                            curSession = null;
                        }
                    }
                    bool ret = SendBinaryPacket("DLMessageDisconnect", "Goodbye");
                }
#if TRACE
            }
            catch (Exception)
            {
            }
#endif
            base.Stop();
        }

        internal void FinishSession(MobileSyncSession session)
        {
            if (curSession == session)
                curSession = null;
        }

        public MobileSyncSession NewSession(string dataClass)
        {
            if (curSession != null)
            {
                if (curSession.DataClass == dataClass)
                {
                    curSession.Start();
                    return curSession;
                }
                else
                {
                    curSession.Dispose();
                    curSession = null;
                }
            }
            MobileSyncSession session = new MobileSyncSession(this, dataClass);
            curSession = session;
            session.Start();
            return session;
        }

        public MobileSyncSession NewContactsSession
        {
            get
            {
                return NewSession(ContactsDataClass);
            }
        }

        /// <summary>
        /// Starts (or resumes) the sync session of Safari's bookmarks.
        /// </summary>
        public MobileSyncSession NewBookmarksSession
        {
            get
            {
                return NewSession("com.apple.Bookmarks");
            }
        }

        /// <summary>
        /// Starts (or resumes) the sync session of the Notes app.
        /// </summary>
        public MobileSyncSession NewNotesSession
        {
            get
            {
                return NewSession("com.apple.Notes");
            }
        }

        public MobileSyncSession NewCalendarSession
        {
            get
            {
                if (_calendarSession == null)
                {
                    _calendarSession = new MobileSyncSession(this, "com.apple.Calendars");
                    _calendarSession.Start();
                    return _calendarSession;
                }
                else
                {
                    _calendarSession.Start();
                    return _calendarSession;
                }
            }
        }
    }

    public class MobileSyncTask : AsyncTask
    {
        MobileSyncService syncService;

        public MobileSyncTask(SyncCompletedHandler completed, object userState) : base(completed, userState) { }

        /// <summary>
        /// A task run on its own talks to the device through a sync service of its own; a manager's
        /// commit replaces it with the service of its open session.
        /// </summary>
        public MobileSyncTask(AMDevice device, SyncCompletedHandler completed, object userState) : base(completed, userState)
        {
            syncService = new MobileSyncService(device);
        }

        public MobileSyncService SyncService
        {
            get { return syncService; }
            set { syncService = value; }
        }

        internal class SyncTask : AsyncTask
        {
            MobileSyncService syncService;

            public SyncTask(MobileSyncService syncService, SyncCompletedHandler completed, object userState) : base(completed, userState)
            {
                this.syncService = syncService;
            }

            protected bool Send(NSPropertyList packet)
            {
                return SyncService.SendBinaryPacket(packet);
            }

            protected bool Receive(out NSPropertyList dict)
            {
                return SyncService.ReceiveBinaryPacket(out dict);
            }

            public MobileSyncService SyncService { get { return syncService; } }
        }

        internal class RequestTask : SyncTask
        {
            NSPropertyList request;
            NSPropertyList response;

            public RequestTask(MobileSyncService syncService, NSPropertyList requestPacket, SyncCompletedHandler completed, object userState)
                : base(syncService, completed, userState)
            {
                request = requestPacket;
            }

            public RequestTask(MobileSyncService syncService, NSArray requestPacket, SyncCompletedHandler completed, object userState)
                : base(syncService, completed, userState)
            {
                request = new NSPropertyList(requestPacket);
            }

            protected override bool OnWork(object workUserState)
            {
                bool ret = Send(request);
                if (ret)
                    ret = Receive(out response);
                return ret && base.OnWork(workUserState);
            }

            public override object Result { get { return response; } }

            public NSPropertyList Response { get { return response; } }
        }
    }
}

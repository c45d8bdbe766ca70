/*
 * Holds one sync session for a single data class over a MobileSyncService and builds the array
 * messages sent to it as binary packets. Start and Stop are reference-counted. Only the first
 * Start sends the sync-data-class request and waits for a reply. Only the Stop that brings the
 * count back to zero sends the finish request, stops the service and tells it this session is
 * finished. Dispose counts as one Stop, and the finalizer sends nothing.
 */
using System;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class MobileSyncSession : IDisposable
    {
        /// <summary>
        /// Marker placed in the last message slot when no parameter dictionary is supplied.
        /// </summary>
        public const string EmptyParameterString = "___EmptyParameterString___";
        public const string SDMessageRemapRecordIdentifiers = "SDMessageRemapRecordIdentifiers";
        
        protected const string RecordEntityNameKey = "com.apple.syncservices.RecordEntityName";

        MobileSyncService syncService;
        string dataClass;
        bool started = false;
        /// <summary>
        /// Number of Start calls not yet matched by Stop. The device is contacted only when this
        /// moves from 0 to 1 or from 1 to 0.
        /// </summary>
        int startCount = 0;
	    public MobileSyncSession(MobileSyncService syncService, string dataClass)
	    {
            this.syncService = syncService;
            this.dataClass = dataClass;
	    }

        ~MobileSyncSession()
        {
            // Passing false skips Stop, so finalization never sends packets.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
        }

        public virtual bool Start()
        {
            if (startCount == 0)
            {
                // Nested Starts reuse this result without resending, so a failed first start makes
                // every nested Start return false as well.
                started = StartSyncData();
            }
            ++startCount;
            return started;
        }

        public virtual void Stop()
        {
            --startCount;
            if (startCount == 0)
            {
                if (started)
                {
                    // The reply to the finish request is read only if the send succeeded, and its
                    // content is discarded.
                    if (syncService.SendBinaryPacket(FinishSessionOnDeviceRequest))
                    {
                        NSPropertyList plist; 
                        syncService.ReceiveBinaryPacket(out plist);
                    }
                    started = false;
                    syncService.Stop();              
                }
                // This runs whenever the count reaches zero, even if starting had failed.
                syncService.FinishSession(this);
            }
        }

        public bool StartSyncData()
        {
            NSPropertyList plist; 
            // Success needs both the send and a reply. The && skips the receive when the send
            // fails, and the reply content is ignored.
            return syncService.SendBinaryPacket(SyncDataClassWithDevice) 
                   && syncService.ReceiveBinaryPacket(out plist);
        }

        /// <summary>
        /// Sends only. No reply is read, and the start count and started flag stay unchanged.
        /// </summary>
        public bool Cancel(string reason)
        {
            return syncService.SendBinaryPacket(new object[]{"SDMessageCancelSession", reason});
        }

        public string DataClass
        {
            get { return dataClass; }
        }

        public bool Started
        {
            get { return started; }
        }

        protected NSArray GetMessage(string messageName)
        {
            // Fields in order: message name, data class, "---", the current local time as a
            // property-list date string, 106, and the empty-parameter marker.
            return new NSArray(new object[]{messageName, dataClass, @"---", NSPropertyList.DateTimeToString(DateTime.Now), 106, EmptyParameterString});
        }

        public NSArray SyncDataClassWithDevice
        {
            get
            {
                return GetMessage(@"SDMessageSyncDataClassWithDevice");
            }
        }

        public NSArray GetAllRecordsFromDeviceRequest
        {
            get
            {
                return new NSArray(new object[]{"SDMessageGetAllRecordsFromDevice", dataClass});
            }
        }

        public NSArray AcknowledgeChangesFromDeviceRequest
        {
            get
            {
                return new NSArray(new object[]{"SDMessageAcknowledgeChangesFromDevice", dataClass});
            }
        }
        
        public NSArray FinishSessionOnDeviceRequest
        {
            get
            {
                return new NSArray(new object[]{"SDMessageFinishSessionOnDevice", dataClass});
            }
        }

        public NSArray SDMessageClearAllRecordsOnDevice
        {
            get
            {
                return new NSArray(new object[]{ "SDMessageClearAllRecordsOnDevice", dataClass, EmptyParameterString });
            }
        }

        private NSArray GetProcessChangesMessage(NSDictionary entities, NSDictionary syncprot)
        {
            NSArray msg = new NSArray();
            msg.Add("SDMessageProcessChanges");
            msg.Add(dataClass);
            msg.Add(entities);
            msg.Add(true); //isLastChanges
            // Either way the message ends up with five elements, and the marker stands in for a
            // missing link dictionary.
            if (syncprot != null) {
                msg.Add(syncprot);
            }else{
                msg.Add(EmptyParameterString);
            }
            return msg;
        }
        
        public NSArray GetProcessChangesMessage(NSDictionary entities, params string[] entityNames)
        {
            NSDictionary syncprot = null;
            // A null or empty entityNames leaves syncprot null, so the marker is sent in its
            // place.
            if (entityNames != null && entityNames.Length > 0) {
                syncprot = new NSDictionary();
                NSArray names = new NSArray(entityNames);
                syncprot.Add("SynCProtXmlLinkEntityNamesKey", names);
                syncprot.Add("SynCProtXmlLinkAllRecordsOfPulledEntityTypeSentKey", true);
            }
            
            return GetProcessChangesMessage(entities, syncprot);
        }

        /// <summary>
        /// Wraps a single entity under entityName and always attaches the link dictionary, even
        /// when entityNames is an empty array.
        /// </summary>
        public NSArray GetProcessChangesMessage(string entityName, NSDictionary entity, string[] entityNames)
        {
            NSDictionary entities = new NSDictionary();
            entities.Add(entityName, entity);
           
            NSDictionary syncprot = new NSDictionary();
            NSArray names = new NSArray(entityNames);
            syncprot.Add("SynCProtXmlLinkEntityNamesKey", names);
            syncprot.Add("SynCProtXmlLinkAllRecordsOfPulledEntityTypeSentKey", true);

            return GetProcessChangesMessage(entities, syncprot);
        }           
    }
}

/*
 * Implements the contact database over a device sync session. Refresh empties the cache, starts a
 * session for the contacts namespace, pulls records in up to eight rounds and parses them into
 * contacts, groups and their properties, and it calls Finish on every path after the throttle
 * check. Reads hand back clones or fresh snapshots, so the cache changes only through the edit
 * methods, which set an ItemState on a record and queue it as an Operation. Queued changes go out
 * when PerformSync brings the suspend count to 0. SendChanges posts the changed nodes, and
 * RemapIdentifiers replaces the temporary keys of new records with the keys the device returns.
 */
using System;
using System.Collections.Generic;
using ZALRELIN;
using ZALRELIN.Device;
 using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB : IContactDB, IBatchDB
    {
        /// <summary>
        /// Device sync session, used both to pull records in Refresh and to send queued changes and
        /// read back key remaps.
        /// </summary>
        private MobileSync mSync;
        ContactDao db;
        /// <summary>
        /// Filled by mSync.Start on each refresh.
        /// </summary>
        SyncType m_SyncType;
        int m_AnchorId;

		#region Initialize
		
		/// <summary>
		/// Starts one interval in the past, so the very first non-forced Refresh runs instead of
		/// being throttled.
		/// </summary>
		private int m_LastRefreshTick = Environment.TickCount - REFRESH_INTERVAL;
        /// <summary>
        /// Milliseconds that must pass between non-forced refreshes.
        /// </summary>
        const int REFRESH_INTERVAL = 500;
        /// <summary>
        /// Reported as the progress ErrorCode when a refresh is skipped.
        /// </summary>
        private int m_LastSyncId = 0;
        /// <summary>
        /// Depth of SuspendSync calls. Queued operations are sent only when PerformSync brings it
        /// back to 0.
        /// </summary>
        private int m_SuspendCount = 0;
        public LocalContactDB(SmartDevice device)
        {
            mSync = new MobileSync(device);
            db = new ContactDao();
        }

        #endregion
        #region IBatchDB 成员

        /// <summary>
        /// Always false, so only the time check can skip a non-forced refresh.
        /// </summary>
        public bool HasOperation
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region IContactDB 成员


        /// <summary>
        /// The last property found by GetPropertyCache. Refresh resets it because the cached
        /// properties are replaced.
        /// </summary>
        Property m_PreProperty = null;
        /// <summary>
        /// Pending changes, at most one per entity object. No entity class overrides Equals, so
        /// keys compare by reference.
        /// </summary>
        Dictionary<AbstractEntity, Operation> m_Operations = new Dictionary<AbstractEntity, Operation>();
        /// <summary>
        /// Maps each new contact's, group's and property's temporary id to its device id; filled by
        /// RemapIdentifiers.
        /// </summary>
        Dictionary<int, int> m_AddContacts = new Dictionary<int, int>();
        Dictionary<int, int> m_AddGroups = new Dictionary<int, int>();
        Dictionary<PropertyId, PropertyId> m_AddProperties = new Dictionary<PropertyId, PropertyId>();

		public bool Refresh(IProgress progress)
        {
            return this.Refresh(false, progress);
        }

        public bool Refresh(bool force,IProgress progress)
        {
            if (!force)
            {
                // Throttled: within 500 ms of the last refresh the cache is left as it is, the
                // progress completes with the last sync id as ErrorCode, and true is returned.
                if (Environment.TickCount - m_LastRefreshTick < REFRESH_INTERVAL || HasOperation)
                {
                    progress.ErrorCode = m_LastSyncId;
                    progress.FireComplete();
                    return true;
                }
            }

            // The tick is taken before the pull, so a failed refresh also throttles the next
            // non-forced one.
            m_LastRefreshTick = Environment.TickCount;
            try
            {
                // The cache is emptied before the session starts, so a refresh that fails part-way
                // leaves only the records parsed so far.
                db.Clear();
                m_PreProperty = null;
                // Sends the current time in property-list date format. The session type and anchor
                // come back through the out parameters.
                mSync.Start(ContactProtocols.NAMESPACE, NSPropertyList.DateTimeToString(DateTime.Now),
                             106, out m_SyncType, out m_AnchorId);
                // When Async reports true, the refresh ends here with the progress completed and
                // false returned; the finally block still finishes the session.
                if (progress.Async(10))
                {
                    progress.FireComplete();
                    return false;
                }
                bool hasData = false;
                // Runs up to eight fetch rounds; each further round runs only while the previous
                // one succeeded and reported more data. E.g. data reported after rounds one and
                // two but not after three means three rounds. A failed round ends the chain, and
                // the refresh reports FAIL.
                bool success = this.GetChange(progress, 20, out hasData);
                if (success && hasData)
                    success = this.GetChange(progress, 30, out hasData);
                if (success && hasData)
                    success = this.GetChange(progress, 40, out hasData);
                if (success && hasData)
                    success = this.GetChange(progress, 50, out hasData);
                if (success && hasData)
                    success = this.GetChange(progress, 60, out hasData);
                if (success && hasData)
                    success = this.GetChange(progress, 70, out hasData);
                if (success && hasData)
                    success = this.GetChange(progress, 80, out hasData);
                if (success && hasData)
                    success = this.GetChange(progress, 90, out hasData);

                if (success)
                {
                    progress.FireComplete();
                    progress.SyncResult = SyncResult.SUCCESS;
                    return true;
                }

                progress.FireComplete();
                progress.SyncResult = SyncResult.FAIL;
                return false;
            }
            finally
            {
                // Runs on every path out of the try, including exceptions from parsing, so each
                // started session is finished.
                mSync.Finish();
            }
        }
        /// <summary>
        /// Requests all records, then receives one batch. On success the batch is parsed into the
        /// cache, and hasData tells Refresh whether to ask again. If either call fails, hasData is
        /// forced false so no further round runs, and the progress is marked FAIL.
        /// </summary>
        private bool GetChange(IProgress progress,int percent, out bool hasData)
        {
            if (this.mSync.GetAllRecords())
            {
                NSDictionary dic;
                NSDictionary extra;

                if (this.mSync.ReceiveChanges(out dic, out hasData, out extra))
                {
                    this.ParseRecord(dic);
                    progress.SyncResult = SyncResult.SUCCESS;
                    return true;
                }
            }

            hasData = false;
            progress.SyncResult = SyncResult.FAIL;
            return false;
        }

        private bool ParseRecord(NSDictionary dic)
        {
            if (dic == null)
                return false;

            // Each entry maps a record key to its node. Entries with no node or no entity name are
            // skipped, and entity names not handled below are ignored.
            foreach (var subDicItem in dic)
            {
                NSDictionary subDic = (NSDictionary)subDicItem.Value;
                string key = subDicItem.Key;

                if (subDic == null)
                    continue;

                string entityName = (string)subDic[ContactProtocols.RecordEntityNameKey];

                if (entityName == null)
                    continue;
                Contact contact = null;
                switch (entityName)
                {

                    case ContactProtocols.ContactEntityName:
                        // Contacts and groups are cached directly; a duplicate id makes db.Add
                        // throw.
                        contact = new Contact(key, subDic);
                        db.Add(contact);
                        break;
                    case ContactProtocols.GroupEntityName:
                        ContactGroup group = new ContactGroup(key, subDic);
                        db.Add(group);
                        break;
                    //normal property
                    case ContactProtocols.URLEntityName:
                    case ContactProtocols.PhoneNumberEntityName:
                    case ContactProtocols.EmailEntityName:
                    case ContactProtocols.RelatedNameEntityName:
                        // Properties are attached through the contact id in their key, so the
                        // owner must already be cached when the property is parsed; otherwise the
                        // property is not kept.
                        NormalProperty normalProperty = new NormalProperty(subDicItem.Key, subDic);
                        Contact now = db.GetContact(normalProperty.Id.ContactId);
                        if(now != null)
                            now.AddProperty(normalProperty);
                        break;
                    //address
                    case ContactProtocols.AddressEntityName:
                        AddressProperty addressProperty = new AddressProperty(key, subDic);
                        contact = db.GetContact(addressProperty.Id.ContactId);
                        if (contact != null)
                            contact.AddProperty(addressProperty);
                        break;
                    //im
                    case ContactProtocols.IMEntityName:
                        IMProperty imProperty = new IMProperty(key, subDic);
                        Contact imContact = db.GetContact(imProperty.Id.ContactId);
                        if (imContact != null)
                            imContact.AddProperty(imProperty);
                        break;
                    //date
                    case ContactProtocols.DateEntityName:
                        DateProperty dateProperty = new DateProperty(key, subDic);
                        Contact dateContact = db.GetContact(dateProperty.Id.ContactId);
                        if (dateContact != null)
                            dateContact.AddProperty(dateProperty);
                        break;
                }
                
            }
            return true;
        }

        /// <summary>
        /// Each call must be balanced by a PerformSync. While the count is above 0, edits only
        /// queue operations.
        /// </summary>
        public void SuspendSync()
        {
            m_SuspendCount++;
        }

        /// <summary>
        /// Calls at count 0 do nothing; the call that brings the count to 0 sends the queue.
        /// </summary>
        public void PerformSync()
        {
            if (m_SuspendCount > 0)
            {
                m_SuspendCount--;
                if (m_SuspendCount == 0)
                { 
                   this.PerformChange();
                } 
            }
        }
        /// <summary>
        /// Sends the queued changes, then applies the key remap. The queue is cleared only when
        /// both succeed, so a failure keeps the operations for the next PerformSync.
        /// </summary>
        private bool PerformChange()
        {
            if (m_Operations.Count > 0)
            {
                if (!SendChanges())
                    return false;

                if (!RemapIdentifiers())
                    return false;
                m_Operations.Clear();
            }
            return true;
        }

        /// <summary>
        /// Every queued entity adds its entity name to the link lists, but only NewAdd, Modify and
        /// Delete entities add a record; UnChanged and PreAdd entries are left out.
        /// </summary>
        private bool SendChanges()
        {
            NSDictionary link = null;
            NSArray relationship = new NSArray();
            NSArray mainRelationship = new NSArray();
            NSDictionary record = new NSDictionary();
            List<string> entityNamelist = new List<string>();
            foreach (var opItem in m_Operations)
            {
                if (!entityNamelist.Contains(opItem.Key.RecordEntityName))
                {
                    entityNamelist.Add(opItem.Key.RecordEntityName);
                }

                ItemState state = opItem.Key.ItemState;
                if (state == ItemState.UnChanged || state == ItemState.PreAdd)
                    continue;

                // Each record goes under the entity's current key with the node its OnGetNode
                // builds, which is where field edits are written into the node.
                record.Add(opItem.Key.Key, opItem.Key.Node);
            }

            foreach (string entityName in entityNamelist)
            {
                // Contact and group names go under the main link keys, and all other entity names
                // under the device link keys.
                switch (entityName)
                {
                    case ContactProtocols.ContactEntityName:
                    case ContactProtocols.GroupEntityName:
                        mainRelationship.Add(entityName);
                        break;
                    default:
                        relationship.Add(entityName);
                        break;
                }
            }

            if (mainRelationship.Count > 0)
            {
                if (link == null)
                    link = new NSDictionary();
                link.Add("SynCProtXmlLinkEntityNamesKey", mainRelationship);
                link.Add("SynCProtXmlLinkAllRecordsOfPulledEntityTypeSentKey", true);
            }

            if (relationship.Count > 0)
            {
                if(link == null)
                    link = new NSDictionary();
                link.Add("SyncDeviceLinkEntityNamesKey", relationship);
                link.Add("SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey", true);
            }

            return mSync.SendChanges(record, true, link);
        }
        /// <summary>
        /// Reads the key map for the records just sent and applies it to each NewAdd entity. The
        /// entity is re-parsed from its new key, its old and new ids are recorded in the matching
        /// map, its state returns to UnChanged, and its progress gets SUCCESS. When the remap call
        /// fails, the method returns false and changes nothing.
        /// </summary>
        private bool RemapIdentifiers()
        {
            NSDictionary reMap;
            if (mSync.RemapIdentifiers(out reMap))
            {
                foreach (var opItem in m_Operations)
                {
                    Operation operater = opItem.Value;
                    AbstractEntity track = opItem.Key;

                    if (track.ItemState != ItemState.NewAdd)
                        continue;

                    object result;
                    string newKey = string.Empty;
                    // A NewAdd entity missing from the map gets FAIL with an error text and keeps
                    // its state.
                    if (!reMap.TryGetValue(track.Key, out result))
                    {
                        operater.Progress.SyncResult = SyncResult.FAIL;
                        operater.Progress.ErrorText = "Can~not find response identifiers";
                        continue;
                    }
                        
                    newKey = (string)result;

                    switch (track.RecordEntityName)
                    {
                        case ContactProtocols.ContactEntityName:
                            Contact contact = (Contact)track;
                            int tempId = contact.Id;
                            // ParseKey needs a numeric key for a contact; e.g. temporary id 42
                            // remapped to "57" records 42 mapped to 57, and the contact's id
                            // becomes 57.
                            contact.ParseKey(newKey);
                            m_AddContacts.Add(tempId, contact.Id);
                            break;
                        case ContactProtocols.GroupEntityName:
                            ContactGroup group = (ContactGroup)track;
                            int tempGId = group.Id;
                            group.ParseKey(newKey);
                            m_AddGroups.Add(tempGId, group.Id);
                            break;
                        default:
                            if (track is Property)
                            {
                                Property property = (Property)track;
                                // The old id is taken before ParseKey replaces it, so both ids can
                                // be recorded.
                                PropertyId id = property.Id;
                                property.ParseKey(newKey);
                                m_AddProperties.Add(id, property.Id);
                            }
                            break;
                    }

                    track.ItemState = ItemState.UnChanged;
                    operater.Progress.SyncResult = SyncResult.SUCCESS;
                }

                return true;
            }

            return false;
        }

        public IStoreInfo[] GetStores()
        {
            return db.GetStores();
        }

        public IStoreInfo GetStore(int id)
        {
            return db.GetStore(id);
        }

        public bool Clear(IProgress progress)
        {
            throw new NotSupportedException();
        }

        public bool GetCount(out int count)
        {
            return db.GetCount(out count);
        }

        public bool GetSize(out long size, IProgress progress)
        {
            return db.GetSize(out size, progress);
        }

        /// <summary>
        /// One-entry cache of the last property looked up, matched by hash value and then by id
        /// equality.
        /// </summary>
        private Property GetPropertyCache(IPropertyId id)
        {
            if (m_PreProperty != null)
            {
                // The hash check is a cheap filter before Equals. Both compare contact id, kind
                // and identifier, so ids from any IPropertyId implementation can hit.
                if (CalcPropertyIdHashCode(m_PreProperty.Id) == CalcPropertyIdHashCode(id)
                    && m_PreProperty.Id.Equals(new PropertyId(id)))
                {
                    return m_PreProperty;
                }
            }
            Property temp = null;
            // On a miss, the owning contact is searched. A found property replaces the cached one,
            // while a failed search leaves the cache as it was and returns null.
            Contact contact = db.GetContact(id.ContactId);
            if (contact != null)
            {
                if (contact.TryGetProperty(new PropertyId(id), out temp))
                {

                    m_PreProperty = temp;
                    return temp;
                }
            }
            return temp;
        }

        /// <summary>
        /// Returns clones, so edits to the results do not reach the cache; an unknown contact gives
        /// an empty array.
        /// </summary>
        public IProperty[] GetPropertys(int contactId)
        {
            Contact contact = db.GetContact(contactId);
            if (contact != null)
            {
                List<Property> list = new List<Property>();
                foreach (Property item in contact.Propertys)
                {
                    list.Add((Property)item.Clone());
                }
                return list.ToArray();
            }

            return new Property[0];
        }

        /// <summary>
        /// The same, filtered by kind; e.g. PhoneNumber on a contact with two phones and an email
        /// gives two clones.
        /// </summary>
        public IProperty[] GetPropertys(int contactId, PropertyKind kind)
        {
            Contact contact = db.GetContact(contactId);
            if (contact != null)
            {
                List<Property> list = new List<Property>();
                foreach (Property item in contact.Propertys)
                {
                    if (item.Id.Kind == kind)
                    {
                        list.Add((Property)item.Clone());
                    }
                }
                return list.ToArray();
            }

            return new Property[0];
        }

        /// <summary>
        /// Returns a clone of the cached property, or null when the contact or property is not
        /// found.
        /// </summary>
        public Property GetProperty(IPropertyId id)
        {
            Property temp = GetPropertyCache(id);
            if (temp != null)
                return (Property)temp.Clone();
            return null;
        }

        IProperty IContactDB.GetProperty(IPropertyId id)
        {
            return this.GetProperty(id);
        }

        /// <summary>
        /// The id must name a cached property. Each SubPropertyKind is tried and the non-null
        /// results kept, so an AddressProperty yields one per address kind even when its value is
        /// null, an IMProperty yields two, and a NormalProperty yields none. NotSupportedException
        /// from a kind is skipped.
        /// </summary>
        public ISubProperty[] GetSubPropertys(IPropertyId id)
        {
            Property temp = GetPropertyCache(id);
            List<ISubProperty> list = new List<ISubProperty>();
            foreach (SubPropertyKind item in Enum.GetValues(typeof(SubPropertyKind)))
            {
                try
                {
                    ISubProperty subProperty =  temp.GetSubProperty(item);
                    if(subProperty != null)
                        list.Add(subProperty);
                }
                catch (NotSupportedException)
                {
                    continue;
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// The id must name a cached property, and the kind must be one that property supplies; the
        /// result is a clone.
        /// </summary>
        public ISubProperty GetSubProperty(IPropertyId id, SubPropertyKind kind)
        {
            Property temp = GetPropertyCache(id);
            Property.SubProperty subProperty = temp.GetSubProperty(kind);
            return (ISubProperty)temp.GetSubProperty(kind).Clone();
        }

        /// <summary>
        /// The contact must be cached. A PreAdd or NewAdd property is removed from the contact and
        /// the progress completes at once, with nothing queued. Any other property is marked Delete
        /// and queued for the next PerformSync. Returns false when the contact has no such
        /// property.
        /// </summary>
        public bool DeleteProperty(IPropertyId id, IProgress progress)
        {
            Contact contact = db.GetContact(id.ContactId);
            PropertyId realId = new PropertyId(id.ContactId, string.Empty, id.Kind, id.Identifier);
            Property pro;
            if (contact.TryGetProperty(realId, out pro))
            {
                ItemState state = pro.ItemState;
                switch (state)
                {
                    case ItemState.NewAdd:
                    case ItemState.PreAdd:
                        contact.RemoveProperty(realId);
                        progress.FireComplete();
                        break;
                    default:
                        pro.ItemState = ItemState.Delete;
                        // An operation already queued for this property, for example after an
                        // earlier edit, is replaced.
                        m_Operations[pro] = new Operation(progress, pro);
                        break;
                }

                return true;

            }
            return false;
        }



        public bool EditProperty(IProperty property, IProgress progress)
        {
            throw new NotSupportedException();
        }

        public bool BeginAddProperty(int contactId, PropertyKind propertyKind, out IPropertyId id)
        {
            throw new NotSupportedException();
        }

        public bool EndAddProperty(IPropertyId id, out IPropertyId fixedId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The contact must be cached. The field is emptied through the property's delete hook
        /// first. Then an UnChanged property becomes Modify, NewAdd and Modify stay as they are,
        /// and PreAdd or Delete throw InvalidOperationException.
        /// </summary>
        public  bool DeleteSubProperty(IPropertyId id,SubPropertyKind kind, IProgress progress)
        {
            Contact contact = db.GetContact(id.ContactId);
            PropertyId realId = new PropertyId(id);
            Property pro;
            if (contact.TryGetProperty(realId, out pro))
            {
                bool result = pro.DeleteSubProperty(kind);
                switch (pro.ItemState)
                {
                    case ItemState.PreAdd:
                        throw new InvalidOperationException();
                    case ItemState.NewAdd:
                    case ItemState.Modify:
                        break;
                    case ItemState.UnChanged:
                        pro.ItemState = ItemState.Modify;
                        break;
                    case ItemState.Delete:
                        throw new InvalidOperationException();
                }

                // Queued with Progress.Empty rather than the caller's progress; an operation
                // already queued for the property is kept.
                if (!m_Operations.ContainsKey(pro))
                {
                    m_Operations.Add(pro, new Operation(Progress.Empty, pro));
                }
                return result;

            }
            return false;
        }

        /// <summary>
        /// Same flow as DeleteSubProperty, but with the given value and the caller's progress. The
        /// result is the property's own edit result, e.g. false for a kind the subclass does not
        /// handle, while the state change and queueing still happen.
        /// </summary>
        public bool EditSubProperty(ISubProperty subProperty, IProgress progress)
        {
            Contact contact = db.GetContact(subProperty.PropertyId.ContactId);
            PropertyId realId = new PropertyId(subProperty.PropertyId);
            Property pro;
            if (contact.TryGetProperty(realId, out pro))
            {
                bool result = pro.EditSubProperty(subProperty.Kind, subProperty.Value);
                switch (pro.ItemState)
                {
                    case ItemState.PreAdd:
                        throw new InvalidOperationException();
                    case ItemState.NewAdd:
                    case ItemState.Modify:
                        break;
                    case ItemState.UnChanged:
                        pro.ItemState = ItemState.Modify;
                        break;
                    case ItemState.Delete:
                        throw new InvalidOperationException();
                }

                if (!m_Operations.ContainsKey(pro))
                {
                    m_Operations.Add(pro, new Operation(progress, pro));
                }
                return result;
            }
            return false;
        }

        
        /// <summary>
        /// Nothing is added to the property. The current snapshot of the kind is returned, which is
        /// null for kinds the property lacks, and the method returns true whenever the property
        /// exists.
        /// </summary>
        public bool AddSubProperty(IPropertyId propertyId, SubPropertyKind kind, out ISubProperty subProperty)
        {
            Contact contact = db.GetContact(propertyId.ContactId);
            PropertyId realId = new PropertyId(propertyId);
            Property pro;
            if (contact.TryGetProperty(realId, out pro))
            {
                subProperty = pro.GetSubProperty(kind);
                return true;
            }
            subProperty = null;
            return false;
        }

        /// <summary>
        /// Clones every cached contact, including PreAdd ones claimed by BeginAddContact.
        /// </summary>
        public IContactInfo[] GetContacts()
        {
            var list = new List<Contact>();
            foreach (Contact item in db.Contacts)
            {
                list.Add((Contact)item.Clone());
            }
            return list.ToArray();
        }

        public IContactInfo GetContact(int id)
        {
            Contact temp = db.GetContact(id);
            if(temp != null)
                return (Contact)temp.Clone();
            return null;
        }

        /// <summary>
        /// Copies the caller's fields onto the cached contact, leaving properties and photo alone,
        /// and moves its state. PreAdd and NewAdd become NewAdd, UnChanged becomes Modify, and
        /// Delete and Modify stay. Returns false for an id that is not cached.
        /// </summary>
        public bool EditContact(IContactInfo contact, IProgress progress)
        {
             Contact temp =  db.GetContact(contact.Id);
             if (temp != null)
             {
                 temp.ParseContact(contact);
                 switch (temp.ItemState)
                 {
                     case ItemState.PreAdd:
                     case ItemState.NewAdd:
                         temp.ItemState = ItemState.NewAdd;
                         break;
                     case ItemState.Delete:
                         break;
                     case ItemState.UnChanged:
                         temp.ItemState = ItemState.Modify;
                         break;
                     case ItemState.Modify:
                         break;
                 }
                 // A second edit of the same contact rides on the operation already queued.
                 if (!m_Operations.ContainsKey(temp))
                     m_Operations.Add(temp, new Operation(progress,temp));
                 return true;
             }

             return false;
        }

        public bool DeleteContact(int contactId, IProgress progress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Claims the next id above the highest cached contact id, e.g. 41 gives 42, and caches an
        /// empty PreAdd contact. SendChanges skips it until EditContact moves it to NewAdd.
        /// </summary>
        public bool BeginAddContact(int storeId, out int id)
        {
            id = db.MaxContactId;
            id = id + 1;
            Contact claim = new Contact(id);
            claim.ItemState = ItemState.PreAdd;
            db.Add(claim);
            return true;
        }

        public bool EndAddContact(int id, out int fixedId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The contact must be cached. Returns null when it has no photo; otherwise returns a clone
        /// of a Picture over the same bytes.
        /// </summary>
        public IPictureInfo GetPicture(int contactId)
        {
            Contact contact = db.GetContact(contactId);
            Picture picture = contact.GetPicture();
            if (picture == null)
                return null;
            return (IPictureInfo)picture.Clone();
        }

        public bool EditPicture(IPictureInfo pictureInfo, IProgress progress)
        {
            throw new NotSupportedException();
        }

        public bool DeletePicture(int pictureId, IProgress progress)
        {
            throw new NotSupportedException();
        }

        public bool BeginAddPicture(int contactId)
        {
            return true;
        }

        #endregion

        #region IContactDB 成员

        public IContactGroupInfo[] GetGroups()
        {
            List<ContactGroup> list = new List<ContactGroup>();
            foreach (ContactGroup item in db.Groups)
            {
                list.Add((ContactGroup)item.Clone());
            }

            return list.ToArray();
        }

        /// <summary>
        /// The id must name a cached group; the result is a clone.
        /// </summary>
        public IContactGroupInfo GetGroup(int id)
        {
            return (ContactGroup)db.GetGroup(id).Clone();
        }

        /// <summary>
        /// The id must name a cached group; returns the contact ids of its members.
        /// </summary>
        public int[] GetGroupMembers(int id)
        {
            List<int> list = new List<int>();
            list.AddRange(db.GetGroup(id).Members.Keys);
            return list.ToArray();
        }

        public bool AddGroupMember(int groupId, int memberId,IProgress progress)
        {
            throw new NotSupportedException();
        }

        public bool RemoveGroupMember(int groupId, int memberId, IProgress progress)
        {
            throw new NotSupportedException();
        }

        public bool EditGroup(IContactGroupInfo group, IProgress progress)
        {
            throw new NotSupportedException();
        }

        public bool DeleteGroup(int id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses the same scheme as BeginAddContact: the next id above the highest group id, cached
        /// as a PreAdd group.
        /// </summary>
        public bool BeginAddGroup(int storeId, out int id)
        {
            int newId = db.MaxGroupId;
            newId++;
            ContactGroup claim = new ContactGroup(newId);
            claim.ItemState = ItemState.PreAdd;
            db.Add(claim);
            id = newId;
            return true;
        }

        public bool EndAddGroup(int id, out int fixedId)
        {
            throw new NotSupportedException();
        }

        #endregion


        #region IContactDB 成员


        public IPropertyLabel[] GetPropertyLabels()
        {
            return db.GetPropertyLabels();
        }

        public IPropertyLabel GetPropertyLabel(string name)
        {
            return db.GetPropertyLabel(name);
        }

        public bool EditPropertyLabel(IPropertyLabel label, IProgress progress)
        {
            throw new NotSupportedException();
        }

        public bool DeletePropertyLabel(string name, IProgress progress)
        {
            throw new NotSupportedException();
        }

        public bool AddPropertyLabel(string name, out IPropertyLabel label)
        {
            throw new NotSupportedException();
        }

        #endregion
        /// <summary>
        /// XORs the kind with IOSUtils.RotateLeft of the contact id by 8 and of the identifier by
        /// 16; a null id gives 0. PropertyId.GetHashCode and GetPropertyCache both use it, so equal
        /// ids hash alike whatever their type.
        /// </summary>
        public static int CalcPropertyIdHashCode(IPropertyId id)
        {
            if(id != null)
                return (int)id.Kind ^ IOSUtils.RotateLeft(id.ContactId, 8) ^ IOSUtils.RotateLeft(id.Identifier, 16);
            return 0;
        }

        #region ILocalContactReader 成员

        public void BeginRead()
        {
        }


        public void EndRead()
        {

        }

        #endregion
    }
}

namespace A
{
    using A;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text;
    using WUL.Zip;

    internal class MQF : NBF
    {
        private SLF owner;
        /// <summary>
        /// Every item passed to the collection VF, in order; HB notifies each one on completion,
        /// including items whose payload is neither a contact nor a group.
        /// </summary>
        private List<OQF> items = new List<OQF>();
        /// <summary>
        /// Keyed by contact NHB, so a second contact with the same key is ignored and the first
        /// entry, with its item, stays.
        /// </summary>
        private Dictionary<string, ContactEntry> contacts = new Dictionary<string, ContactEntry>();
        /// <summary>
        /// Keyed by group NHB; besides groups from items, AddContactChanges adds groups whose
        /// membership it edited, with a null item.
        /// </summary>
        private Dictionary<string, GroupEntry> groups = new Dictionary<string, GroupEntry>();

        public MQF(SLF owner, ZALRELIN.Device.SyncCompletedHandler completed, object state) : base(owner.PS.VC, completed, state)
        {
            this.owner = owner;
        }

        public void VF(QMF contact, OQF item)
        {
            // Only the first registration of a key is kept, and with it the state snapshot taken
            // when that entry was made.
            if (!this.contacts.ContainsKey(contact.NHB))
            {
                this.contacts.Add(contact.NHB, new ContactEntry(contact, item));
            }
        }

        public void VF(RMF group, OQF item)
        {
            if (!this.groups.ContainsKey(group.NHB))
            {
                this.groups.Add(group.NHB, new GroupEntry(group, item));
            }
        }

        public void VF(ICollection<OQF> collection)
        {
            foreach (OQF item in collection)
            {
                this.items.Add(item);
                // Payloads of other types are kept in items only and take no part in building
                // changes.
                if (item.VF is QMF)
                {
                    this.VF((QMF) item.VF, item);
                }
                else if (item.VF is RMF)
                {
                    this.VF((RMF) item.VF, item);
                }
            }
        }

        protected override bool I(object state)
        {
            bool flag = false;
            JBF service = base.VF;
            using (KBF builder = service.DB)
            {
                flag = this.SendChanges(service, builder);
            }
            // Short-circuit: when no request was queued, base.I is not called and false is
            // returned.
            return (flag && base.I(state));
        }

        private bool SendChanges(JBF service, KBF builder)
        {
            bool flag = false;
            TQK records = this.BuildRecordChanges();
            // With no record changes nothing is sent and the result is false; detail changes are
            // not even built.
            if (records.Count > 0)
            {
                // Built after BuildRecordChanges, which runs VF on each contact first, so the
                // birthday rows that ApplyBirthday flags are already flagged when
                // AddContactDetailChanges filters NH rows.
                TQK details = this.BuildDetailChanges();
                NBF.MBF request = new NBF.MBF(service, builder.BB(records, XZF.I(0)), new ZALRELIN.Device.SyncCompletedHandler(this.OnRecordsSynced), WZF.I);
                if (base.UE(request))
                {
                    // The detail request is queued only if the record request was accepted; with
                    // no detail rows the record request alone counts as success.
                    if (details.Count <= 0)
                    {
                        flag = true;
                    }
                    else
                    {
                        RQK message = builder.BB(details, XZF.I(0));
                        NBF.MBF detailRequest = new NBF.MBF(service, message, new ZALRELIN.Device.SyncCompletedHandler(this.OnDetailsSynced), WZF.I);
                        flag = base.UE(detailRequest);
                    }
                }
            }
            return flag;
        }

        protected override void HB(ZALRELIN.Device.SyncCompletedEventArgs args)
        {
            foreach (OQF item in this.items)
            {
                // Every item gets the final args, even those already given a true or false result
                // by the id handlers.
                item.ZE(args);
            }
            base.HB(args);
        }

        private void OnRecordsSynced(object sender, ZALRELIN.Device.SyncCompletedEventArgs args)
        {
            if (args.Result == ZALRELIN.Device.AsyncTaskStatus.Completed)
            {
                VQK reply = args.SyncResult as VQK;
                if (reply != null)
                {
                    if (reply.I == WQK.Array)
                    {
                        RQK response = reply.I;
                        // A reply counts as a success list only when it has more than two elements
                        // and element 0 matches a fixed marker string, compared case-insensitively
                        // under the current culture.
                        if ((response.Count > 2) && string.Equals(response[0].ToString(), VZF.I(0x779c), StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Element 2 is either a table from old ids to new ids or, when it
                            // matches a second fixed value, a plain answer that only confirms
                            // deletions.
                            TQK ids = response[2] as TQK;
                            if (ids != null)
                            {
                                this.UpdateContactIds(ids);
                                this.UpdateGroupIds(ids);
                            }
                            else if (ZZF.I(EEG.I(response[2]), VZF.I(0x68dc)))
                            {
                                foreach (KeyValuePair<string, ContactEntry> pair in this.contacts)
                                {
                                    // OriginalState is the state captured when the entry was made,
                                    // so deletions are recognised even if the record's own state
                                    // has since changed.
                                    if (pair.Value.OriginalState == IWH.Deleted)
                                    {
                                        pair.Value.Item.ZE(true);
                                    }
                                }
                                foreach (KeyValuePair<string, GroupEntry> pair2 in this.groups)
                                {
                                    if (pair2.Value.OriginalState == IWH.Deleted)
                                    {
                                        pair2.Value.Item.ZE(true);
                                    }
                                }
                            }
                        }
                    }
                    // Runs for any VQK reply, whatever its shape: every contact that passes OHB
                    // and is not in the Added state has its item marked done, its membership
                    // changes accepted and AU called.
                    foreach (KeyValuePair<string, ContactEntry> pair3 in this.contacts)
                    {
                        ContactEntry entry = pair3.Value;
                        QMF contact = entry.Contact;
                        if (contact.OHB && (contact.FAB != IWH.Added))
                        {
                            if (entry.Item != null)
                            {
                                entry.Item.ZE(true);
                            }
                            contact.EH.AcceptChanges();
                            contact.AU();
                        }
                    }
                }
            }
            else
            {
                // On failure only the status is kept; items are not touched here and learn the
                // outcome through HB.
                base.VF = args.Status;
            }
        }

        private void OnDetailsSynced(object sender, ZALRELIN.Device.SyncCompletedEventArgs args)
        {
            if (args.Result == ZALRELIN.Device.AsyncTaskStatus.Completed)
            {
                VQK reply = args.SyncResult as VQK;
                if (reply != null)
                {
                    if (reply.I == WQK.Array)
                    {
                        RQK response = reply.I;
                        if ((response.Count > 2) && string.Equals(response[0].ToString(), VZF.I(0x779c), StringComparison.CurrentCultureIgnoreCase))
                        {
                            TQK ids = response[2] as TQK;
                            if (ids != null)
                            {
                                this.UpdateDetailIds(ids);
                            }
                        }
                    }
                    // All detail collections of every contact are accepted once any VQK reply
                    // arrives, whether or not it carried new ids.
                    foreach (KeyValuePair<string, ContactEntry> pair in this.contacts)
                    {
                        ContactEntry entry = pair.Value;
                        QMF contact = entry.Contact;
                        contact.FH.AcceptChanges();
                        contact.GH.AcceptChanges();
                        contact.HH.AcceptChanges();
                        contact.IH.AcceptChanges();
                        contact.KH.AcceptChanges();
                        contact.NH.AcceptChanges();
                        contact.MH.AcceptChanges();
                        contact.EH.AcceptChanges();
                        contact.DU.AcceptChanges();
                        contact.CU.AcceptChanges();
                    }
                }
            }
            else
            {
                base.SC = args.Result;
            }
        }

        private void UpdateContactIds(TQK ids)
        {
            foreach (KeyValuePair<string, ContactEntry> pair in this.contacts)
            {
                ContactEntry entry = pair.Value;
                QMF contact = entry.Contact;
                // Captured before ApplyNewId replaces it, so the group member lists can swap the
                // old id for the new one.
                string oldId = contact.BT.Z;
                // For example, an added contact whose current id is t1, with ids mapping t1 to 42,
                // gets id 42 and updated is true; a contact not in the Added state also yields
                // true.
                bool updated = this.ApplyNewId((FWH) contact, (EPF) contact.BT, ids, entry.Item);
                if (entry.Item != null)
                {
                    entry.Item.ZE(updated);
                }
                if (updated)
                {
                    // This checks that the id changed after the update, so group member lists
                    // are only rewritten when the old and new ids differ.
                    if (!oldId.Equals(contact.BT.Z) && ((contact.EH != null) && (contact.EH.Count > 0)))
                    {
                        // Looks up each group the contact belongs to through the owner's group
                        // list and replaces the old id with the new one in that group's NHB.
                        foreach (HAI membership in (IEnumerable<HAI>) contact.EH)
                        {
                            RMF group = this.owner.EH.OD(membership.VH);
                            if ((group != null) && (group.NHB != null))
                            {
                                group.NHB.Remove(oldId);
                                group.NHB.Add(contact.BT.Z);
                            }
                        }
                    }
                    // Membership rows are accepted and AU runs for every updated contact, even
                    // when the id did not change.
                    contact.EH.AcceptChanges();
                    contact.AU();
                }
            }
        }

        private void UpdateGroupIds(TQK ids)
        {
            foreach (KeyValuePair<string, GroupEntry> pair in this.groups)
            {
                GroupEntry entry = pair.Value;
                RMF group = entry.Group;
                // Groups follow the same id rule as contacts but have no member lists to fix.
                bool flag = this.ApplyNewId((FWH) group, (EPF) group.BT, ids, entry.Item);
                if (entry.Item != null)
                {
                    entry.Item.ZE(flag);
                }
                if (flag)
                {
                    group.AU();
                }
            }
        }

        /// <summary>
        /// Detail rows are matched against the same id table as records; the result of ApplyNewId
        /// is ignored here since these rows pass no item.
        /// </summary>
        private void UpdateDetailIds(TQK ids)
        {
            foreach (KeyValuePair<string, ContactEntry> pair in this.contacts)
            {
                ContactEntry entry = pair.Value;
                QMF contact = entry.Contact;
                QMF.KMF fh = contact.FH;
                this.UpdateRowIds(fh, ids);
                QMF.KMF gh = contact.GH;
                this.UpdateRowIds(gh, ids);
                QMF.LMF hh = contact.HH;
                this.UpdateRowIds(hh, ids);
                this.UpdateRowIds(contact.IH, ids);
                QMF.KMF kh = contact.KH;
                this.UpdateRowIds(kh, ids);
                this.UpdateRowIds(contact.NH, ids);
                QMF.NMF mh = contact.MH;
                this.UpdateRowIds(mh, ids);
                QMF.HMF eh = contact.EH;
                this.UpdateRowIds(eh, ids);
                this.UpdateRowIds(contact.DU, ids);
            }
        }

        private bool ApplyNewId(FWH record, EPF data, TQK ids, OQF item)
        {
            bool flag = false;
            // Only records in the Added state need a server id; any other state returns true
            // without looking at ids.
            if (record.FAB == IWH.Added)
            {
                // The record's current id is the lookup key; a missing key yields an empty string.
                string str = ids.GB(data.Z, string.Empty);
                // An empty answer or one equal to a fixed marker leaves the id unchanged and
                // returns false, with or without an item.
                if (!string.IsNullOrEmpty(str) && !string.Equals(str, VZF.I(0x77db)))
                {
                    data.Z = str;
                    flag = true;
                    return flag;
                }
                if (item != null)
                {
                    return false;
                }
                return flag;
            }
            return true;
        }

        private void UpdateRowIds(HWH rows, TQK ids)
        {
            foreach (FWH row in rows)
            {
                this.ApplyNewId(row, (EPF) row.BT, ids, null);
            }
        }

        private void AddContactChanges(TQK changes, QMF contact)
        {
            // Folds notes, organization, nickname and birthday into BT before the contact is
            // serialized, so the record carries those values.
            VF(contact);
            KeyValuePair<string, object> pair = GPF.I((FWH) contact, GPF.FPF.Z);
            changes.Add(pair.Key, pair.Value);
            string nHB = contact.NHB;
            QMF.BMF[] memberships = contact.EH.GetChanges();
            for (int i = 0; i < memberships.Length; i++)
            {
                QMF.BMF bmf = memberships[i];
                // Each changed membership row is stamped with the contact's key before its groups
                // are edited.
                bmf.NHB = contact.NHB;
                // Added adds the contact to the group in VH; Modified also first removes it from
                // the group in JGB.I; Deleted only removes it from the group in JGB.I; other
                // states change nothing.
                switch (bmf.FAB)
                {
                    case IWH.Modified:
                    case IWH.Added:
                    {
                        if (bmf.FAB == IWH.Modified)
                        {
                            // A changed membership removes the contact from the group it had
                            // before.
                            RMF oldGroup = this.owner.EH.OD(bmf.JGB.I);
                            if (oldGroup != null)
                            {
                                // XZ and YZ bracket each edit of a group's NHB, and VF(group,
                                // null) enlists the group so BuildRecordChanges, which walks
                                // groups after contacts, sends it too.
                                oldGroup.XZ();
                                oldGroup.NHB.Remove(nHB);
                                oldGroup.YZ();
                                this.VF(oldGroup, null);
                            }
                        }
                        RMF newGroup = this.owner.EH.OD(bmf.VH);
                        if (newGroup != null)
                        {
                            newGroup.XZ();
                            newGroup.NHB.Add(nHB);
                            newGroup.YZ();
                            this.VF(newGroup, null);
                        }
                        break;
                    }
                    case IWH.Deleted:
                    {
                        RMF removedGroup = this.owner.EH.OD(bmf.JGB.I);
                        if (removedGroup != null)
                        {
                            removedGroup.XZ();
                            removedGroup.NHB.Remove(nHB);
                            removedGroup.YZ();
                            this.VF(removedGroup, null);
                        }
                        break;
                    }
                }
            }
        }

        private void AddContactDetailChanges(TQK changes, QMF contact)
        {
            // Each detail collection's changed rows are stamped with the contact key and
            // serialized with their own FPF kind, so row types stay distinguishable in one table.
            foreach (QMF.ZLF zlf in contact.GH.GetChanges())
            {
                zlf.NHB = contact.NHB;
                KeyValuePair<string, object> pair = GPF.I((FWH) zlf, GPF.FPF.BB);
                changes.Add(pair.Key, pair.Value);
            }
            foreach (QMF.ZLF zlf2 in contact.FH.GetChanges())
            {
                zlf2.NHB = contact.NHB;
                KeyValuePair<string, object> pair2 = GPF.I((FWH) zlf2, GPF.FPF.CB);
                changes.Add(pair2.Key, pair2.Value);
            }
            foreach (QMF.ZLF zlf3 in contact.KH.GetChanges())
            {
                zlf3.NHB = contact.NHB;
                KeyValuePair<string, object> pair3 = GPF.I((FWH) zlf3, GPF.FPF.GB);
                changes.Add(pair3.Key, pair3.Value);
            }
            QMF.DMF[] dates = contact.IH.GetChanges();
            for (int i = 0; i < dates.Length; i++)
            {
                QMF.DMF df = dates[i];
                df.NHB = contact.NHB;
                KeyValuePair<string, object> pair4 = GPF.I((FWH) df, GPF.FPF.DB);
                changes.Add(pair4.Key, pair4.Value);
            }
            QMF.CMF[] cmfArray2 = contact.HH.GetChanges();
            for (int j = 0; j < cmfArray2.Length; j++)
            {
                QMF.CMF cmf = cmfArray2[j];
                ((QMF.WLF<TPF.PPF>) cmf).NHB = contact.NHB;
                KeyValuePair<string, object> pair5 = GPF.I((FWH) cmf, GPF.FPF.FB);
                changes.Add(pair5.Key, pair5.Value);
            }
            QMF.FMF[] fmfArray = contact.NH.GetChanges();
            for (int k = 0; k < fmfArray.Length; k++)
            {
                QMF.FMF fmf = fmfArray[k];
                // Rows flagged by ApplyBirthday are left out, since their value already travels in
                // the record's birthday field.
                if (!fmf.NHB)
                {
                    ((QMF.WLF<TPF.QPF>) fmf).NHB = contact.NHB;
                    KeyValuePair<string, object> pair6 = GPF.I((FWH) fmf, GPF.FPF.EB);
                    changes.Add(pair6.Key, pair6.Value);
                }
            }
            foreach (QMF.ZLF zlf4 in contact.DU.GetChanges())
            {
                zlf4.NHB = contact.NHB;
                KeyValuePair<string, object> pair7 = GPF.I((FWH) zlf4, GPF.FPF.HB);
                changes.Add(pair7.Key, pair7.Value);
            }
        }

        private void AddGroupChange(TQK changes, RMF group)
        {
            KeyValuePair<string, object> pair = GPF.I((FWH) group, GPF.FPF.AB);
            // Groups whose serialization gives an empty key are skipped; the indexer lets a later
            // group with the same key overwrite an earlier one.
            if (!string.IsNullOrEmpty(pair.Key))
            {
                changes[pair.Key] = pair.Value;
            }
        }

        private TQK BuildRecordChanges()
        {
            TQK tqk = new TQK();
            // Contacts are processed before groups because contact processing can enlist more
            // groups through VF(group, null).
            foreach (KeyValuePair<string, ContactEntry> pair in this.contacts)
            {
                this.AddContactChanges(tqk, pair.Value.Contact);
            }
            foreach (KeyValuePair<string, GroupEntry> pair2 in this.groups)
            {
                this.AddGroupChange(tqk, pair2.Value.Group);
            }
            return tqk;
        }

        private TQK BuildDetailChanges()
        {
            TQK tqk = new TQK();
            foreach (KeyValuePair<string, ContactEntry> pair in this.contacts)
            {
                this.AddContactDetailChanges(tqk, pair.Value.Contact);
            }
            return tqk;
        }

        internal static void VF(QMF contact)
        {
            ApplyNotes(contact);
            ApplyOrganization(contact);
            ApplyNickname(contact);
            ApplyBirthday(contact);
        }

        private static void ApplyBirthday(QMF contact)
        {
            // Runs only when NH changed; the birthday is then reset to DateTime.MinValue and stays
            // there unless a live row of kind 11 is found.
            if (contact.NH.Modified)
            {
                bool flag = false;
                contact.BT.birthday = DateTime.MinValue;
                foreach (QMF.FMF fmf in (IEnumerable<GAI>) contact.NH)
                {
                    switch (fmf.FAB)
                    {
                        case IWH.Unchanged:
                        case IWH.Added:
                        case IWH.Modified:
                            // The first Unchanged, Added or Modified row whose BE is 11 supplies
                            // the birthday and is flagged, and the loop stops; deleted rows are
                            // ignored.
                            if (string.Equals(fmf.BE, ((int) 11).ToString()))
                            {
                                contact.BT.birthday = fmf.WH;
                                fmf.NHB = true;
                                flag = true;
                            }
                            break;
                    }
                    if (flag)
                    {
                        break;
                    }
                }
            }
        }

        private static void ApplyNickname(QMF contact)
        {
            if (contact.LH.Modified)
            {
                bool flag = false;
                // Entries in other states are skipped; the first Unchanged, Added or Modified
                // entry sets the nickname and ends the loop, and if none qualifies the nickname is
                // left as it was.
                foreach (KAI kai in (IEnumerable<KAI>) contact.LH)
                {
                    switch (kai.FAB)
                    {
                        case IWH.Unchanged:
                        case IWH.Added:
                        case IWH.Modified:
                            break;

                        default:
                            continue;
                    }
                    contact.BT.nickname = kai.WH;
                    flag = true;
                    if (!flag)
                    {
                        continue;
                    }
                    break;
                }
            }
        }

        private static void ApplyOrganization(QMF contact)
        {
            if (!contact.JH.Modified)
            {
                return;
            }
            bool flag = false;
            // The first live entry fills job title, company and department; each later non-deleted
            // entry is appended to notes as a new line of its MI, LI, JI and KI parts joined by a
            // fixed separator, and a deleted entry met before any live one clears the three
            // fields.
            foreach (MAI mai in (IEnumerable<MAI>) contact.JH)
            {
                if (flag)
                {
                    if (mai.FAB != IWH.Deleted)
                    {
                        TPF tpf = contact.BT;
                        tpf.notes = tpf.notes + Environment.NewLine;
                        if (!string.IsNullOrEmpty(mai.MI))
                        {
                            TPF tpf2 = contact.BT;
                            tpf2.notes = tpf2.notes + mai.MI;
                        }
                        if (!string.IsNullOrEmpty(mai.LI))
                        {
                            TPF tpf3 = contact.BT;
                            tpf3.notes = tpf3.notes + VZF.I(0x367a) + mai.LI;
                        }
                        if (!string.IsNullOrEmpty(mai.JI))
                        {
                            TPF tpf4 = contact.BT;
                            tpf4.notes = tpf4.notes + VZF.I(0x367a) + mai.JI;
                        }
                        if (!string.IsNullOrEmpty(mai.KI))
                        {
                            TPF tpf5 = contact.BT;
                            tpf5.notes = tpf5.notes + VZF.I(0x367a) + mai.KI;
                        }
                    }
                    continue;
                }
                switch (mai.FAB)
                {
                    case IWH.Unchanged:
                    case IWH.Added:
                    case IWH.Modified:
                        // With both MI and LI they are combined through a fixed format string;
                        // with only MI it stands alone; otherwise LI is used, even if empty.
                        if (!string.IsNullOrEmpty(mai.MI) && !string.IsNullOrEmpty(mai.LI))
                        {
                            contact.BT.jobtitle = string.Format(VZF.I(0x77e0), mai.MI, mai.LI);
                        }
                        else if (!string.IsNullOrEmpty(mai.MI))
                        {
                            contact.BT.jobtitle = mai.MI;
                        }
                        else
                        {
                            contact.BT.jobtitle = mai.LI;
                        }
                        contact.BT.companyname = mai.KI;
                        contact.BT.department = mai.JI;
                        flag = true;
                        break;

                    case IWH.Deleted:
                        contact.BT.companyname = string.Empty;
                        contact.BT.department = string.Empty;
                        contact.BT.jobtitle = string.Empty;
                        break;
                }
            }
        }

        private static void ApplyNotes(QMF contact)
        {
            if (contact.MH.Modified)
            {
                StringBuilder builder = new StringBuilder();
                // Notes are reset to a fixed string and keep it when no live entry exists;
                // ApplyOrganization runs after this and appends to the result.
                contact.BT.notes = VZF.I(0x1b7);
                foreach (KAI kai in (IEnumerable<KAI>) contact.MH)
                {
                    switch (kai.FAB)
                    {
                        case IWH.Unchanged:
                        case IWH.Added:
                        case IWH.Modified:
                            builder.AppendLine(kai.WH);
                            break;
                    }
                }
                if (builder.Length > 0)
                {
                    // AppendLine leaves a trailing line break; the text is capped at 65536
                    // characters, so 70000 characters of notes keep the first 65536.
                    contact.BT.notes = builder.ToString(0, Math.Min(builder.Length, 0x10000));
                }
            }
        }

        private class ContactEntry
        {
            public QMF Contact;
            public IWH OriginalState;
            public OQF Item;

            public ContactEntry(QMF contact, OQF item)
            {
                this.Contact = contact;
                // Snapshot of the contact's state at registration, read by OnRecordsSynced after
                // the state may have moved on.
                this.OriginalState = contact.FAB;
                this.Item = item;
            }
        }

        private class GroupEntry
        {
            public RMF Group;
            public IWH OriginalState;
            public OQF Item;

            public GroupEntry(RMF group, OQF item)
            {
                this.Group = group;
                this.OriginalState = group.FAB;
                this.Item = item;
            }
        }
    }
}

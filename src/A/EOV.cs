/*
 * Collects contacts and groups to upload, each with an optional per-item callback, and sends them
 * as two batches over one connection: first the records, then the contacts' sub-records. Before a
 * contact is serialized, its notes, organization, nickname and birthday are folded into its QT.
 * Its membership changes pull the affected groups into the record batch. A reply carrying an id
 * map replaces the ids of Added records, remaps group member lists and reports per-item results
 * through the callbacks. The completion override then passes the overall result to each registered
 * item.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace A
{
	internal class EOV : BOL
	{
		private KQV context;

		/// <summary>
		/// Holds every callback passed to YV(FOV[]), whatever it wraps; each of them receives the
		/// final result in IL.
		/// </summary>
		private List<FOV> items = new List<FOV>();

		/// <summary>
		/// Keyed by contact.JU. A second registration with the same key is ignored, so the first
		/// callback stays.
		/// </summary>
		private Dictionary<string, EOV.ContactEntry> contacts = new Dictionary<string, EOV.ContactEntry>();

		private Dictionary<string, EOV.GroupEntry> groups = new Dictionary<string, EOV.GroupEntry>();

		public EOV(KQV context, ZALRELIN.Device.SyncCompletedHandler completed, object userState) : base(context.JU.ZW, completed, userState)
		{
			this.context = context;
		}

		public void YV(YBV contact, FOV callback)
		{
			if (!this.contacts.ContainsKey(contact.JU))
			{
				this.contacts.Add(contact.JU, new EOV.ContactEntry(contact, callback));
			}
		}

		public void YV(EBV group, FOV callback)
		{
			if (!this.groups.ContainsKey(group.JU))
			{
				this.groups.Add(group.JU, new EOV.GroupEntry(group, callback));
			}
		}

		/// <summary>
		/// Items that wrap neither a contact nor a group are still kept in items, so they get the
		/// final result but add nothing to the upload.
		/// </summary>
		public void YV(FOV[] callbacks)
		{
			foreach (FOV item in callbacks)
			{
				this.items.Add(item);
				if (item.YV is YBV)
				{
					this.YV((YBV)item.YV, item);
				}
				else if (item.YV is EBV)
				{
					this.YV((EBV)item.YV, item);
				}
			}
		}

		protected override bool I(object state)
		{
			bool flag = false;
			DOL session = base.YV;
			// The connection comes from session.QL and is disposed once SendChanges returns.
			using (LOL connection = session.QL)
			{
				flag = this.SendChanges(session, connection);
			}
			// Short-circuit: base.I runs only when SendChanges reported success.
			return flag && base.I(state);
		}

		private bool SendChanges(DOL session, LOL connection)
		{
			bool result = false;
			FRX records = this.BuildRecordChanges();
			// With no record changes nothing is sent, not even sub-record changes, and the method
			// returns false.
			if (records.Count > 0)
			{
				FRX subRecords = this.BuildSubRecordChanges();
				ERX recordRequest = connection.LL(records, LAV.I(0));
				BOL.QOL recordTask = new BOL.QOL(session, recordRequest, new ZALRELIN.Device.SyncCompletedHandler(this.OnRecordsSynced), OAV.I);
				// The sub-record request is queued only after NB accepts the record task; if NB
				// refuses it, false is returned.
				if (base.NB(recordTask))
				{
					if (subRecords.Count > 0)
					{
						ERX subRecordRequest = connection.LL(subRecords, LAV.I(0));
						BOL.QOL subRecordTask = new BOL.QOL(session, subRecordRequest, new ZALRELIN.Device.SyncCompletedHandler(this.OnSubRecordsSynced), OAV.I);
						result = base.NB(subRecordTask);
					}
					else
					{
						result = true;
					}
				}
			}
			return result;
		}

		protected override void IL(ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			// Each item from YV(FOV[]) receives the overall result before the base completion
			// runs.
			foreach (FOV item in this.items)
			{
				((KMN)item).YB(e);
			}
			base.IL(e);
		}

		private void OnRecordsSynced(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			// On failure the result is stored in base.ZW, and no callback or AcceptChanges runs.
			if (e.Result == PRN.Success)
			{
				CRX response = TTV.I(e.SyncResult);
				if (response != null)
				{
					if (response.I == URX.Array)
					{
						ERX values = response.I;
						// An id map is read only from an array reply with more than two values
						// whose first value equals DAV.I(19016), compared ignoring case under the
						// current culture; element 2 holds the map.
						if (values.Count > 2 && string.Equals(values[0].ToString(), DAV.I(19016), StringComparison.CurrentCultureIgnoreCase))
						{
							FRX idMap = IAV.I(values[2]);
							if (idMap != null)
							{
								// Contacts are mapped before groups, and each call reports
								// per-item success through the callbacks.
								this.ApplyContactIdMap(idMap);
								this.ApplyGroupIdMap(idMap);
							}
						}
					}
					// This pass runs whether or not an id map arrived: contacts that pass AU and
					// are not Added report success and commit their membership changes.
					foreach (KeyValuePair<string, EOV.ContactEntry> current in this.contacts)
					{
						YBV contact = current.Value.Contact;
						if (((XKQ<WOV>)contact).AU && contact.WY != RKQ.Added)
						{
							if (current.Value.Callback != null)
							{
								((KMN)current.Value.Callback).YB(true);
							}
							contact.BO.AcceptChanges();
							contact.DH();
						}
					}
				}
			}
			else
			{
				base.ZW = e.Result;
			}
		}

		private void OnSubRecordsSynced(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			if (e.Result == PRN.Success)
			{
				CRX response = TTV.I(e.SyncResult);
				if (response != null)
				{
					if (response.I == URX.Array)
					{
						ERX values = response.I;
						if (values.Count > 2 && string.Equals(values[0].ToString(), DAV.I(19016), StringComparison.CurrentCultureIgnoreCase))
						{
							FRX idMap = IAV.I(values[2]);
							if (idMap != null)
							{
								this.ApplySubRecordIdMap(idMap);
							}
						}
					}
					// All nine sub-collections of each registered contact are committed, whether
					// or not an id map arrived.
					foreach (KeyValuePair<string, EOV.ContactEntry> current in this.contacts)
					{
						YBV contact = current.Value.Contact;
						contact.VO.AcceptChanges();
						contact.OO.AcceptChanges();
						contact.PO.AcceptChanges();
						contact.SO.AcceptChanges();
						contact.NO.AcceptChanges();
						contact.MO.AcceptChanges();
						contact.JO.AcceptChanges();
						contact.RO.AcceptChanges();
						contact.BO.AcceptChanges();
					}
				}
			}
			else
			{
				base.ZW = e.Result;
			}
		}

		/// <summary>
		/// Example: an Added contact with id t1 whose map entry is 42 gets QT.Z = 42. Each group it
		/// belongs to then swaps t1 for 42 in its JU member list, and the memberships are
		/// committed.
		/// </summary>
		private void ApplyContactIdMap(FRX idMap)
		{
			foreach (KeyValuePair<string, EOV.ContactEntry> current in this.contacts)
			{
				YBV contact = current.Value.Contact;
				string oldId = contact.QT.Z;
				bool flag = this.ApplyIdMapping(contact, contact.QT, idMap, current.Value.Callback);
				if (current.Value.Callback != null)
				{
					((KMN)current.Value.Callback).YB(flag);
				}
				if (flag)
				{
					// Group lists are rewritten only when the id actually changed; non-Added
					// contacts keep their ids.
					if (!string.Equals(oldId, contact.QT.Z))
					{
						if (contact.BO != null && contact.BO.Count > 0)
						{
							foreach (QMP membership in (IEnumerable<QMP>)contact.BO)
							{
								EBV group = this.context.BO.UQ(membership.EO);
								if (group != null && group.JU != null)
								{
									group.JU.Remove(oldId);
									group.JU.Add(contact.QT.Z);
								}
							}
						}
					}
					contact.BO.AcceptChanges();
					contact.DH();
				}
			}
		}

		private void ApplyGroupIdMap(FRX idMap)
		{
			foreach (KeyValuePair<string, EOV.GroupEntry> current in this.groups)
			{
				EBV group = current.Value.Group;
				bool flag = this.ApplyIdMapping(group, group.QT, idMap, current.Value.Callback);
				if (current.Value.Callback != null)
				{
					((KMN)current.Value.Callback).YB(flag);
				}
				if (flag)
				{
					group.DH();
				}
			}
		}

		private void ApplySubRecordIdMap(FRX idMap)
		{
			foreach (KeyValuePair<string, EOV.ContactEntry> current in this.contacts)
			{
				YBV contact = current.Value.Contact;
				this.ApplyIdMappings(contact.VO, idMap);
				this.ApplyIdMappings(contact.OO, idMap);
				this.ApplyIdMappings(contact.PO, idMap);
				this.ApplyIdMappings(contact.SO, idMap);
				this.ApplyIdMappings(contact.NO, idMap);
				this.ApplyIdMappings(contact.MO, idMap);
				this.ApplyIdMappings(contact.JO, idMap);
				this.ApplyIdMappings(contact.RO, idMap);
				this.ApplyIdMappings(contact.BO, idMap);
			}
		}

		/// <summary>
		/// For an Added record, the current id item.Z is looked up in the map with an empty
		/// default. A non-empty result that differs from DAV.I(19079) becomes the new id and counts
		/// as success. Records in any other state succeed without change.
		/// </summary>
		private bool ApplyIdMapping(IKQ record, MVV item, FRX idMap, FOV callback)
		{
			bool result = false;
			if (record.WY == RKQ.Added)
			{
				string newId = idMap.OL(item.Z, string.Empty);
				if (!string.IsNullOrEmpty(newId) && !string.Equals(newId, DAV.I(19079)))
				{
					item.Z = newId;
					result = true;
				}
			}
			else
			{
				result = true;
			}
			return result;
		}

		private void ApplyIdMappings(SKQ records, FRX idMap)
		{
			foreach (IKQ record in records)
			{
				this.ApplyIdMapping(record, (MVV)record.QT, idMap, null);
			}
		}

		/// <summary>
		/// YV(contact) folds the derived fields into QT before the contact is serialized, so they
		/// travel in the same entry.
		/// </summary>
		private void AddContactChanges(FRX changes, YBV contact)
		{
			EOV.YV(contact);
			KeyValuePair<string, object> keyValuePair = AVV.I(contact, AVV.JVV.Z);
			changes.Add(keyValuePair.Key, keyValuePair.Value);
			string contactId = contact.JU;
			YBV.VBV[] memberships = contact.BO.GetChanges();
			for (int i = 0; i < memberships.Length; i++)
			{
				YBV.VBV membership = memberships[i];
				membership.JU = contact.JU;
				RKQ state = membership.WY;
				// Example: a membership moved from group A to group B is Modified. A, found
				// through QY.I, loses the contact id, and B, found through EO, gains it; both are
				// registered for upload.
				if (state == RKQ.Modified)
				{
					EBV oldGroup = this.context.BO.UQ(membership.QY.I);
					if (oldGroup != null)
					{
						// Each group edit is bracketed by GG and YG and then registered with a
						// null callback, so BuildRecordChanges serializes it afterwards.
						oldGroup.GG();
						oldGroup.JU.Remove(contactId);
						oldGroup.YG();
						this.YV(oldGroup, null);
					}
				}
				if (state == RKQ.Modified || state == RKQ.Added)
				{
					EBV newGroup = this.context.BO.UQ(membership.EO);
					if (newGroup != null)
					{
						newGroup.GG();
						newGroup.JU.Add(contactId);
						newGroup.YG();
						this.YV(newGroup, null);
					}
				}
				else if (state == RKQ.Deleted)
				{
					// A Deleted membership only removes the contact from its old group.
					EBV oldGroup = this.context.BO.UQ(membership.QY.I);
					if (oldGroup != null)
					{
						oldGroup.GG();
						oldGroup.JU.Remove(contactId);
						oldGroup.YG();
						this.YV(oldGroup, null);
					}
				}
			}
		}

		/// <summary>
		/// Each changed entry in seven sub-collections is stamped with the owning contact's id and
		/// serialized under its collection's JVV kind. Notes, organizations and nicknames are not
		/// among them; those reach QT through YV.
		/// </summary>
		private void AddSubRecordChanges(FRX changes, YBV contact)
		{
			YBV.QBV[] array = contact.OO.GetChanges();
			for (int i = 0; i < array.Length; i++)
			{
				YBV.QBV qBV = array[i];
				qBV.JU = contact.JU;
				KeyValuePair<string, object> keyValuePair = AVV.I(qBV, AVV.JVV.LL);
				changes.Add(keyValuePair.Key, keyValuePair.Value);
			}
			YBV.QBV[] array2 = contact.VO.GetChanges();
			for (int j = 0; j < array2.Length; j++)
			{
				YBV.QBV qBV2 = array2[j];
				qBV2.JU = contact.JU;
				KeyValuePair<string, object> keyValuePair2 = AVV.I(qBV2, AVV.JVV.WL);
				changes.Add(keyValuePair2.Key, keyValuePair2.Value);
			}
			YBV.QBV[] array3 = contact.NO.GetChanges();
			for (int k = 0; k < array3.Length; k++)
			{
				YBV.QBV qBV3 = array3[k];
				qBV3.JU = contact.JU;
				KeyValuePair<string, object> keyValuePair3 = AVV.I(qBV3, AVV.JVV.OL);
				changes.Add(keyValuePair3.Key, keyValuePair3.Value);
			}
			YBV.PBV[] array4 = contact.SO.GetChanges();
			for (int l = 0; l < array4.Length; l++)
			{
				YBV.PBV pBV = array4[l];
				pBV.JU = contact.JU;
				KeyValuePair<string, object> keyValuePair4 = AVV.I(pBV, AVV.JVV.QL);
				changes.Add(keyValuePair4.Key, keyValuePair4.Value);
			}
			YBV.OBV[] array5 = contact.PO.GetChanges();
			for (int m = 0; m < array5.Length; m++)
			{
				YBV.OBV oBV = array5[m];
				((YBV.DBV<WOV.CVV>)oBV).JU = contact.JU;
				KeyValuePair<string, object> keyValuePair5 = AVV.I(oBV, AVV.JVV.VL);
				changes.Add(keyValuePair5.Key, keyValuePair5.Value);
			}
			YBV.XBV[] array6 = contact.MO.GetChanges();
			for (int n = 0; n < array6.Length; n++)
			{
				YBV.XBV xBV = array6[n];
				// Dates flagged by UpdateBirthday are skipped, because their value was already
				// copied to QT.birthday.
				if (!xBV.JU)
				{
					((YBV.DBV<WOV.UVV>)xBV).JU = contact.JU;
					KeyValuePair<string, object> keyValuePair6 = AVV.I(xBV, AVV.JVV.BL);
					changes.Add(keyValuePair6.Key, keyValuePair6.Value);
				}
			}
			YBV.QBV[] array7 = contact.JO.GetChanges();
			for (int num = 0; num < array7.Length; num++)
			{
				YBV.QBV qBV4 = array7[num];
				qBV4.JU = contact.JU;
				KeyValuePair<string, object> keyValuePair7 = AVV.I(qBV4, AVV.JVV.PL);
				changes.Add(keyValuePair7.Key, keyValuePair7.Value);
			}
		}

		private void AddGroupChanges(FRX changes, EBV group)
		{
			KeyValuePair<string, object> keyValuePair = AVV.I(group, AVV.JVV.DL);
			// Uses the indexer, so an existing key is overwritten instead of added twice.
			changes[keyValuePair.Key] = keyValuePair.Value;
		}

		private FRX BuildRecordChanges()
		{
			FRX changes = new FRX();
			// Contacts come first because their membership changes register extra groups, which
			// the group loop below then includes.
			foreach (KeyValuePair<string, EOV.ContactEntry> current in this.contacts)
			{
				this.AddContactChanges(changes, current.Value.Contact);
			}
			foreach (KeyValuePair<string, EOV.GroupEntry> current2 in this.groups)
			{
				this.AddGroupChanges(changes, current2.Value.Group);
			}
			return changes;
		}

		private FRX BuildSubRecordChanges()
		{
			FRX changes = new FRX();
			foreach (KeyValuePair<string, EOV.ContactEntry> current in this.contacts)
			{
				this.AddSubRecordChanges(changes, current.Value.Contact);
			}
			return changes;
		}

		/// <summary>
		/// Notes are rebuilt before organizations because UpdateOrganization appends extra
		/// organizations to the notes that UpdateNotes has just reset. Reversing the order would
		/// lose that text when both changed.
		/// </summary>
		internal static void YV(YBV contact)
		{
			EOV.UpdateNotes(contact);
			EOV.UpdateOrganization(contact);
			EOV.UpdateNickname(contact);
			EOV.UpdateBirthday(contact);
		}

		private static void UpdateBirthday(YBV contact)
		{
			// Runs only when MO changed. The birthday is reset to DateTime.MinValue, and the first
			// non-deleted date whose IB is 11 sets it and is flagged JU. With no match, the
			// birthday stays MinValue.
			if (contact.MO.Modified)
			{
				contact.QT.birthday = DateTime.MinValue;
				foreach (YBV.XBV date in contact.MO)
				{
					RKQ state = date.WY;
					if ((state == RKQ.Added || state == RKQ.Modified || state == RKQ.Unchanged) && string.Equals(date.IB, 11.ToString()))
					{
						contact.QT.birthday = date.KO;
						date.JU = true;
						break;
					}
				}
			}
		}

		private static void UpdateNickname(YBV contact)
		{
			// Takes the first non-deleted nickname; if every entry is deleted, QT.nickname is left
			// unchanged.
			if (contact.IO.Modified)
			{
				foreach (PMP nickname in contact.IO)
				{
					RKQ state = ((IKQ)nickname).WY;
					if (state == RKQ.Added || state == RKQ.Modified || state == RKQ.Unchanged)
					{
						contact.QT.nickname = nickname.KO;
						break;
					}
				}
			}
		}

		private static void UpdateOrganization(YBV contact)
		{
			// The first live organization sets job title, company and department, and deleted ones
			// seen before it clear those three fields. Each later non-deleted organization is
			// added to notes on a new line, with RP, NP and IP joined by DAV.I(10681). Example:
			// [Deleted, A, B] clears the fields, fills them from A, then appends B.
			if (contact.XO.Modified)
			{
				bool flag = false;
				foreach (NMP organization in contact.XO)
				{
					RKQ state = ((IKQ)organization).WY;
					if (flag)
					{
						if (state != RKQ.Deleted)
						{
							contact.QT.notes = BTV.I(contact.QT.notes, Environment.NewLine);
							if (!string.IsNullOrEmpty(organization.DW))
							{
								contact.QT.notes = BTV.I(contact.QT.notes, organization.DW);
							}
							if (!string.IsNullOrEmpty(organization.RP))
							{
								contact.QT.notes = VAV.I(contact.QT.notes, DAV.I(10681), organization.RP);
							}
							if (!string.IsNullOrEmpty(organization.NP))
							{
								contact.QT.notes = VAV.I(contact.QT.notes, DAV.I(10681), organization.NP);
							}
							if (!string.IsNullOrEmpty(organization.IP))
							{
								contact.QT.notes = VAV.I(contact.QT.notes, DAV.I(10681), organization.IP);
							}
						}
						continue;
					}
					if (state == RKQ.Unchanged || state == RKQ.Added || state == RKQ.Modified)
					{
						if (!string.IsNullOrEmpty(organization.DW) && !string.IsNullOrEmpty(organization.RP))
						{
							// With both DW and RP set, they are combined through DAV.I(19084);
							// otherwise whichever is set is used, and RP may be empty.
							contact.QT.jobtitle = string.Format(DAV.I(19084), organization.DW, organization.RP);
						}
						else if (!string.IsNullOrEmpty(organization.DW))
						{
							contact.QT.jobtitle = organization.DW;
						}
						else
						{
							contact.QT.jobtitle = organization.RP;
						}
						contact.QT.companyname = organization.IP;
						contact.QT.department = organization.NP;
						flag = true;
					}
					else if (state == RKQ.Deleted)
					{
						contact.QT.companyname = string.Empty;
						contact.QT.department = string.Empty;
						contact.QT.jobtitle = string.Empty;
					}
				}
			}
		}

		private static void UpdateNotes(YBV contact)
		{
			// When RO changed, notes restart from DAV.I(110), and each non-deleted note is
			// appended with a line break, so notes a and b give a, newline, b, newline. The text
			// is cut to 65536 characters, and with no live notes it stays DAV.I(110).
			if (contact.RO.Modified)
			{
				StringBuilder stringBuilder = new StringBuilder();
				contact.QT.notes = DAV.I(110);
				foreach (PMP note in contact.RO)
				{
					RKQ state = ((IKQ)note).WY;
					if (state == RKQ.Added || state == RKQ.Modified || state == RKQ.Unchanged)
					{
						stringBuilder.AppendLine(note.KO);
					}
				}
				if (stringBuilder.Length > 0)
				{
					contact.QT.notes = stringBuilder.ToString(0, Math.Min(stringBuilder.Length, 65536));
				}
			}
		}

		/// <summary>
		/// Pairs a contact with its callback and the WY state it had when registered.
		/// </summary>
		private class ContactEntry
		{
			public YBV Contact;

			public RKQ State;

			public FOV Callback;

			public ContactEntry(YBV contact, FOV callback)
			{
				this.Contact = contact;
				this.State = contact.WY;
				this.Callback = callback;
			}
		}

		private class GroupEntry
		{
			public EBV Group;

			public RKQ State;

			public FOV Callback;

			public GroupEntry(EBV group, FOV callback)
			{
				this.Group = group;
				this.State = group.WY;
				this.Callback = callback;
			}
		}
	}
}

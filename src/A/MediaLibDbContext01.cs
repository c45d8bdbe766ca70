using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace A
{
	/// <summary>
	/// Both dictionaries are keyed by the item's GZ id, so registering the same contact or group
	/// again is ignored and the first task is kept.
	/// </summary>
	internal class TFF : QFB
	{
		private TCF _engine;											// owner container!
		/// <summary>
		/// Every task passed to UF(VFF[]) is stored here, including ones matching neither item
		/// kind, so LB reports the final response to all of them.
		/// </summary>
		private List<VFF> _tasks = new List<VFF>();						// task list holder, if created!
		private Dictionary<string, ContactEntry> _contacts = new Dictionary<string, ContactEntry>();
		private Dictionary<string, GroupEntry> _groups = new Dictionary<string, GroupEntry>();

		public TFF( TCF engine, BKK callback, object state )
			: base( engine.GZ.PC, callback, state )
		{
			this._engine = engine;
		}

		public void UF( SDF contact, VFF outgoingTask )
		{
			if ( !_contacts.ContainsKey(contact.GZ) )
			{
                _contacts.Add( contact.GZ, new ContactEntry( contact, outgoingTask ) );
			}
		}

		public void UF( TDF group, VFF outgoingTask )
		{
			if (!this._groups.ContainsKey(group.GZ))
			{
				this._groups.Add( group.GZ, new GroupEntry( group, outgoingTask ) );
			}
		}

        private class ContactEntry
        {
            public SDF Item;
            public YVD ChangeType;
            public VFF Task;

            public ContactEntry(SDF item, VFF task)
            {
                this.Item = item;
                ChangeType = item.BU;
                Task = task;
            }
        }

        private class GroupEntry
        {
            public TDF Item;
            public YVD ChangeType;
            public VFF Task;

            public GroupEntry(TDF item, VFF task)
            {
                this.Item = item;
                ChangeType = item.BU;
                Task = task;
            }
        }

		/// <summary>
		/// A task is tried as a contact (WRF) before a group (XRF), and DQF or FQF then yields the
		/// item registered with that task.
		/// </summary>
		public void UF(VFF[] tasks)
		{
			foreach (VFF task in tasks)
			{
				_tasks.Add(task);
				if (WRF.I(task.UF) != null)
				{
                    this.UF(DQF.I(task.UF), task);
				}
				else if (XRF.I(task.UF) != null)
				{
                    this.UF(FQF.I(task.UF), task);
				}
			}
		}

		/// <summary>
		/// Because &amp;&amp; short-circuits, base.I runs only when SendChanges returns true; an
		/// empty bundle or a refused command skips it.
		/// </summary>
		protected override bool I(object input)
		{
			bool restult = false;
			LFB context = base.UF;
			using (MFB lockedObj = context.DB)
			{
				restult = this.SendChanges(context, lockedObj);
			}

			return (restult && base.I(input));
		}

		/// <summary>
		/// Returns false when no contact or group produced a change or when the main command is
		/// refused. The extension bundle is built first but is submitted only after KE accepts the
		/// main command. An empty extension bundle counts as success without a second command.
		/// </summary>
		private bool SendChanges(LFB context, MFB lockedObj)
		{
			bool restult = false;
            ILJ updatedInBundle = this.BuildChanges();

			if (0 < updatedInBundle.Count )
			{
                ILJ changeData = this.BuildExtensionChanges();
                QFB.PFB sqlCmd = new QFB.PFB(context, 
                        lockedObj.BB(updatedInBundle, YNF.I(0)), new BKK(this.OnChangesSent), DOF.I);

                if(base.KE(sqlCmd))
                {
                    if (0 < changeData.Count )
                    {
                        GLJ table = lockedObj.BB(changeData, YNF.I(0));

                        QFB.PFB sqlCmdMapping = new QFB.PFB(context,
                                table, new BKK(this.OnExtensionsSent), DOF.I);

                        restult = base.KE(sqlCmdMapping);
                    }
                    else
                    {
                        restult = true;
                    }
                }
			}
			return restult;
		}

		/// <summary>
		/// Forwards the final response to every registered task, cast to TLK, before the base
		/// handling runs.
		/// </summary>
		protected override void LB(CKK response)
		{
			foreach (VFF task in _tasks)
			{
				((TLK)task).UE((PNK)response);
			}
			base.LB(response);
		}

        /// <summary>
        /// New ids are read only from a SQLITE result with more than two elements whose first
        /// element matches XNF.I(17278), ignoring case; element 2 holds the id map. After that,
        /// contacts that have HZ set and are not Added get their task completed with true and their
        /// memberships accepted. A failed reply stores its status in RC instead.
        /// </summary>
        private void OnChangesSent(object notification, CKK Message)
        {
            if (Message.IB == AKK.SUCCEEDED)
            {
                JLJ target = OPF.I(Message.WB);
                if (target != null)
                {
                    if (target.I == KLJ.SQLITE)
                    {
                        GLJ commandResult = target.I;
                        if (commandResult.Count > 2)
                        {
                            if (string.Equals(commandResult[0].ToString(), XNF.I(17278), StringComparison.CurrentCultureIgnoreCase))
                            {
                                ILJ newItems = JOF.I(commandResult[2]);
                                if (null != newItems)
                                {
                                    this.ApplyContactIds(newItems);
                                    this.ApplyGroupIds(newItems);
                                }
                            }
                        }
                    }

					foreach (KeyValuePair<string, ContactEntry> iter in this._contacts )
					{
						SDF media = iter.Value.Item;
						if (((VVD<AFF>)media).HZ && YVD.Added != media.BU)
						{
							if (iter.Value.Task != null)
							{
								((TLK)iter.Value.Task).UE( true );
							}

                            media.ZF.AcceptChanges();
                            media.YQ();
						}
					}
                }
            }
            else
            {
                base.RC = Message.IB;
            }
        }

        /// <summary>
        /// Maps new ids onto each contact's sub-records, then accepts the pending changes in eight
        /// sub-collections of every contact; a failed reply stores its status in RC.
        /// </summary>
        private void OnExtensionsSent(object notification, CKK Message)
        {
            if (Message.IB == AKK.SUCCEEDED)
            {
                JLJ target = OPF.I(Message.WB);
                if (target != null)
                {
                    if (target.I == KLJ.SQLITE)
                    {
                        GLJ commandResult = target.I;
                        if (commandResult.Count > 2)
                        {
                            if (string.Equals(commandResult[0].ToString(), XNF.I(17278), StringComparison.CurrentCultureIgnoreCase))
                            {
                                ILJ newItems = JOF.I(commandResult[2]);
                                if (null != newItems)
                                {
                                    this.ApplyListIds(newItems);
                                }
                            }
                        }
                    }

					foreach (KeyValuePair<string, ContactEntry> iter in this._contacts)
					{
						SDF media = iter.Value.Item;
						media.AG.AcceptChanges();
						media.BG.AcceptChanges();
						media.CG.AcceptChanges();
						media.DG.AcceptChanges();
						media.FG.AcceptChanges();
						media.IG.AcceptChanges();
						media.HG.AcceptChanges();
						media.ZF.AcceptChanges();
					}
                }
            }
            else
            {
                base.RC = Message.IB;
            }
        }

        /// <summary>
        /// The old id in rowguid is read before UpdateDatabaseId can overwrite it, and the task
        /// receives the outcome. On success, if CRF.I(old, new) is true, every group in the
        /// contact's ZF memberships gets the new id in place of the old one in its GZ list. For
        /// example, t is removed and 42 is added. Groups that UD cannot find, or whose list is
        /// null, are skipped.
        /// </summary>
        private void ApplyContactIds(ILJ changedIds)
        {
			foreach (KeyValuePair<string, ContactEntry> iter in this._contacts)
			{
				SDF media = iter.Value.Item;
                string rowguid = ((OEF)media.AQ).Z;
                bool successful = this.UpdateDatabaseId(media, (LEF)media.AQ, changedIds, iter.Value.Task);

                if (null != iter.Value.Task)
                {
                    ((TLK)iter.Value.Task).UE(successful);
                }

				if (successful)
				{
                    if (CRF.I(rowguid, ((OEF)media.AQ).Z) && media.ZF != null)
					{
						if (media.ZF.Count > 0)
						{
							foreach (WLH spItem in (IEnumerable<WLH>)media.ZF)
							{
	                            TDF scid = this._engine.ZF.UD(spItem.RG);
								if (scid == null || scid.GZ == null)
								{
	                                continue;
	                            }
					    	    scid.GZ.Remove( rowguid );
								scid.GZ.Add(((OEF)media.AQ).Z);
							}
						}
					}
	                media.ZF.AcceptChanges();
					media.YQ();
				}
			}
        }

		/// <summary>
		/// Each group's task is completed with whether its id was resolved, and only resolved
		/// groups get YQ.
		/// </summary>
		private void ApplyGroupIds(ILJ updatedIds)
		{
			foreach (KeyValuePair<string, GroupEntry> iter in this._groups )
			{
				TDF media = iter.Value.Item;
				bool ssfulness = this.UpdateDatabaseId(media, (LEF)media.AQ, updatedIds, iter.Value.Task );

				if (null != iter.Value.Task)
				{
					((TLK)iter.Value.Task).UE(ssfulness);
				}

				if (ssfulness)
				{
					media.YQ();
				}
			}
		}

        /// <summary>
        /// Set the outgoing item pending update
        /// </summary>
        private void ApplyListIds(ILJ updatedIds)
        {
			foreach (KeyValuePair<string, ContactEntry> iter in this._contacts )
			{
				SDF ctInfo = iter.Value.Item;
				ApplyItemIds((UVD)ctInfo.AG, updatedIds);
				ApplyItemIds((UVD)ctInfo.BG, updatedIds);
				ApplyItemIds((UVD)ctInfo.CG, updatedIds);
				ApplyItemIds((UVD)ctInfo.DG, updatedIds);
				ApplyItemIds((UVD)ctInfo.FG, updatedIds);
				ApplyItemIds((UVD)ctInfo.IG, updatedIds);
				ApplyItemIds((UVD)ctInfo.HG, updatedIds);
				ApplyItemIds((UVD)ctInfo.ZF, updatedIds);
            }
        }

        /// <summary>
        /// Only Added items are remapped. Their current id Z is looked up in changedIds, with empty
        /// as the default, and replaced unless the mapped value is empty or equals XNF.I(17341).
        /// For example, Z = t with map {t: 42} gives Z = 42 and true, while a missing key keeps t
        /// and returns false. Items in any other state return true.
        /// </summary>
        private bool UpdateDatabaseId(XVD mediaItem, LEF dbIdInfo, ILJ changedIds, VFF outgoingTask)
        {
            bool result = false;

            if (mediaItem.BU == YVD.Added)
            {
                string originDBID = changedIds.GB(dbIdInfo.Z, string.Empty);
                if (!string.IsNullOrEmpty(originDBID))
                {
                    if (!string.Equals(originDBID, XNF.I(17341)))
                    {
                        dbIdInfo.Z = originDBID;
                        result = true;
                    }
                }
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The success flag is discarded, and TRF.I is passed in place of a task.
        /// </summary>
        private void ApplyItemIds(UVD container, ILJ changedIds)
        {
            foreach (object srcObj in (IEnumerable)container)
            {
                XVD unit = VRF.I(srcObj);
                this.UpdateDatabaseId(unit, ZQF.I(unit.AQ), changedIds, TRF.I);
            }
        }

		/// <summary>
		/// Refreshes the flattened fields through UF and adds the contact record. Each pending
		/// membership then becomes group edits: Modified moves the contact from group CU.I to RG,
		/// Added joins RG, and Deleted leaves CU.I. Groups that UD cannot find are skipped. Every
		/// edit is bracketed by RT and TT and then queued.
		/// </summary>
		private void AddContactChanges(ILJ changes, SDF contact)
		{
			UF(contact);
			KeyValuePair<string, object> entry = NEF.I((XVD)contact, NEF.MEF.Z);
			changes.Add(entry.Key, entry.Value);

			string contactId = contact.GZ;
			SDF.CDF[] references = contact.ZF.GetChanges();
			for (int idx = 0; idx < references.Length; idx++)
			{
				SDF.CDF reference = references[idx];
				reference.GZ = contact.GZ;
				YVD state = reference.BU;

				if (state == YVD.Modified || state == YVD.Added)
				{
					if (state == YVD.Modified)
					{
						TDF oldGroup = _engine.ZF.UD(reference.CU.I);
						if (oldGroup != null)
						{
							oldGroup.RT();
							oldGroup.GZ.Remove(contactId);
							oldGroup.TT();
							this.AddGroupChange(changes, oldGroup);
						}
					}

					TDF newGroup = _engine.ZF.UD(reference.RG);
					if (newGroup != null)
					{
						newGroup.RT();
						newGroup.GZ.Add(contactId);
						newGroup.TT();
						this.AddGroupChange(changes, newGroup);
					}
				}
				else if (state == YVD.Deleted)
				{
					TDF removedGroup = _engine.ZF.UD(reference.CU.I);
					if (removedGroup != null)
					{
						removedGroup.RT();
						removedGroup.GZ.Remove(contactId);
						removedGroup.TT();
						this.AddGroupChange(changes, removedGroup);
					}
				}
			}
		}

		private void AddExtensionChanges(ILJ changes, SDF contact)
		{
			KeyValuePair<string, object> entry;

			foreach (SDF.ADF item in contact.BG.GetChanges())
			{
				item.GZ = contact.GZ;
				entry = NEF.I((XVD)item, NEF.MEF.BB);
				changes.Add(entry.Key, entry.Value);
			}

			foreach (SDF.ADF item in contact.AG.GetChanges())
			{
				item.GZ = contact.GZ;
				entry = NEF.I((XVD)item, NEF.MEF.CB);
				changes.Add(entry.Key, entry.Value);
			}

			foreach (SDF.ADF item in contact.FG.GetChanges())
			{
				item.GZ = contact.GZ;
				entry = NEF.I((XVD)item, NEF.MEF.GB);
				changes.Add(entry.Key, entry.Value);
			}

			foreach (SDF.EDF item in contact.DG.GetChanges())
			{
				item.GZ = contact.GZ;
				entry = NEF.I((XVD)item, NEF.MEF.DB);
				changes.Add(entry.Key, entry.Value);
			}

			foreach (SDF.DDF item in contact.CG.GetChanges())
			{
				((SDF.XCF<AFF.WEF>)item).GZ = contact.GZ;
				entry = NEF.I((XVD)item, NEF.MEF.FB);
				changes.Add(entry.Key, entry.Value);
			}

			foreach (SDF.GDF item in contact.IG.GetChanges())
			{
				// Dates flagged by SyncBirthday are already carried in AQ.birthday, so they are
				// not sent as extension rows.
				if (!item.GZ)
				{
					((SDF.XCF<AFF.XEF>)item).GZ = contact.GZ;
					entry = NEF.I((XVD)item, NEF.MEF.EB);
					changes.Add(entry.Key, entry.Value);
				}
			}

			foreach (SDF.ADF item in contact.JG.GetChanges())
			{
				item.GZ = contact.GZ;
				entry = NEF.I((XVD)item, NEF.MEF.HB);
				changes.Add(entry.Key, entry.Value);
			}
		}

		/// <summary>
		/// Uses the indexer rather than Add, so a group reached through several memberships, or
		/// also registered directly, overwrites its earlier entry whenever NEF.I returns the same
		/// key.
		/// </summary>
		private void AddGroupChange(ILJ changes, TDF group)
		{
			KeyValuePair<string, object> entry = NEF.I((XVD)group, NEF.MEF.AB);
			changes[entry.Key] = entry.Value;
		}

		/// <summary>
		/// Contacts are processed first, so registered groups are serialized after the membership
		/// edits have changed them.
		/// </summary>
		private ILJ BuildChanges()
		{
			ILJ changes = new ILJ();
			foreach (KeyValuePair<string, ContactEntry> iter in this._contacts)
			{
				this.AddContactChanges(changes, iter.Value.Item);
			}
			foreach (KeyValuePair<string, GroupEntry> iter in this._groups)
			{
				this.AddGroupChange(changes, iter.Value.Item);
			}
			return changes;
		}

		private ILJ BuildExtensionChanges()
		{
			ILJ changes = new ILJ();
			foreach (KeyValuePair<string, ContactEntry> iter in this._contacts)
			{
				this.AddExtensionChanges(changes, iter.Value.Item);
			}
			return changes;
		}

		/// <summary>
		/// SyncNotes must run before SyncOrganization: it resets AQ.notes, and SyncOrganization
		/// appends extra organizations to the notes that SyncNotes leaves.
		/// </summary>
		internal static void UF(SDF contact)
		{
			SyncNotes(contact);
			SyncOrganization(contact);
			SyncNickname(contact);
			SyncBirthday(contact);
		}

		/// <summary>
		/// Runs only when the date collection changed. Birthday is reset to DateTime.MinValue, then
		/// the first live date whose GE is "11" is copied and flagged with GZ = true. If no such
		/// date exists, birthday stays MinValue.
		/// </summary>
		private static void SyncBirthday(SDF contact)
		{
			if (contact.IG.Modified)
			{
				bool found = false;
				contact.AQ.birthday = DateTime.MinValue;
				foreach (SDF.GDF date in (IEnumerable<VLH>)contact.IG)
				{
					YVD state = date.BU;
					if (state == YVD.Added || state == YVD.Modified || state == YVD.Unchanged)
					{
						if (string.Equals(date.GE, 11.ToString()))
						{
							contact.AQ.birthday = date.SG;
							date.GZ = true;
							found = true;
						}
					}
					if (found)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Copies the first live nickname; if none is live, the old value stays because nothing is
		/// reset.
		/// </summary>
		private static void SyncNickname(SDF contact)
		{
			if (contact.GG.Modified)
			{
				bool found = false;
				foreach (ZLH nickname in (IEnumerable<ZLH>)contact.GG)
				{
					YVD state = ((XVD)nickname).BU;
					if (state == YVD.Added || state == YVD.Modified || state == YVD.Unchanged)
					{
						contact.AQ.nickname = nickname.SG;
						found = true;
					}
					if (found)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// The first live organization sets jobtitle, companyname and department. Jobtitle is the
		/// XNF.I(17346) format of GC and FH when both are present, otherwise GC, otherwise FH. A
		/// Deleted entry seen before that clears all three fields. Each later non-deleted
		/// organization is appended to notes on a new line: GC, then FH, DH and EH joined with
		/// XNF.I(8942).
		/// </summary>
		private static void SyncOrganization(SDF contact)
		{
			if (contact.EG.Modified)
			{
				bool found = false;
				foreach (BMH organization in (IEnumerable<BMH>)contact.EG)
				{
					YVD state = ((XVD)organization).BU;
					if (found)
					{
						if (state != YVD.Deleted)
						{
							contact.AQ.notes = CPF.I(contact.AQ.notes, Environment.NewLine);
							if (!string.IsNullOrEmpty(organization.GC))
							{
								contact.AQ.notes = CPF.I(contact.AQ.notes, organization.GC);
							}
							if (!string.IsNullOrEmpty(organization.FH))
							{
								contact.AQ.notes = COF.I(contact.AQ.notes, XNF.I(8942), organization.FH);
							}
							if (!string.IsNullOrEmpty(organization.DH))
							{
								contact.AQ.notes = COF.I(contact.AQ.notes, XNF.I(8942), organization.DH);
							}
							if (!string.IsNullOrEmpty(organization.EH))
							{
								contact.AQ.notes = COF.I(contact.AQ.notes, XNF.I(8942), organization.EH);
							}
						}
						continue;
					}

					switch (state)
					{
						case YVD.Unchanged:
						case YVD.Added:
						case YVD.Modified:
							if (!string.IsNullOrEmpty(organization.GC) && !string.IsNullOrEmpty(organization.FH))
							{
								contact.AQ.jobtitle = string.Format(XNF.I(17346), organization.GC, organization.FH);
							}
							else if (!string.IsNullOrEmpty(organization.GC))
							{
								contact.AQ.jobtitle = organization.GC;
							}
							else
							{
								contact.AQ.jobtitle = organization.FH;
							}
							contact.AQ.companyname = organization.EH;
							contact.AQ.department = organization.DH;
							found = true;
							break;
						case YVD.Deleted:
							contact.AQ.companyname = string.Empty;
							contact.AQ.department = string.Empty;
							contact.AQ.jobtitle = string.Empty;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Joins every live note, each followed by a line break, and keeps at most 65536
		/// characters, so 70000 characters become the first 65536. With no live note, notes keeps
		/// XNF.I(110).
		/// </summary>
		private static void SyncNotes(SDF contact)
		{
			if (contact.HG.Modified)
			{
				StringBuilder notes = new StringBuilder();
				contact.AQ.notes = XNF.I(110);
				foreach (ZLH note in (IEnumerable<ZLH>)contact.HG)
				{
					YVD state = ((XVD)note).BU;
					if (state == YVD.Added || state == YVD.Modified || state == YVD.Unchanged)
					{
						notes.AppendLine(note.SG);
					}
				}
				if (notes.Length > 0)
				{
					contact.AQ.notes = notes.ToString(0, Math.Min(notes.Length, 65536));
				}
			}
		}
	}

	/// <summary>
	/// Submits the locked context's GB batch as one command, first queuing WQ's command unless WQ's
	/// SyncState is PENDING.
	/// </summary>
	internal class UFF : QFB
	{
		private TCF _engine;

		public UFF( TCF engine, BKK callback, object state )
			: base( engine.GZ.PC, callback, state )
		{
			this._engine = engine;
		}

		protected override bool I(object input)
		{
            bool result = true;
			LFB context = base.UF;

			// WQ's command has no callback, and whether it was accepted does not affect the return
			// value.
			if (_engine.WQ.SyncState != RJK.PENDING )
			{
                base.KE( _engine.WQ.GZ((BKK)null, DOF.I) );
			}

			using (MFB lockedObj = context.DB)
			{
				GLJ handledItem = lockedObj.GB;
                QFB.PFB sqlCmds = new QFB.PFB(context, handledItem, new BKK(this.OnCommandSent), DOF.I );
                result = base.KE( sqlCmds ); 
			}

            return (result && base.I(input));
		}

        private void OnCommandSent( object notification, CKK Message )
        {
        }
	}

	/// <summary>
	/// Task that ties one contact or group to the operation; the first three base arguments are
	/// null.
	/// </summary>
	internal class VFF : HWD
	{
        public VFF(SDF owner, DKK instance, object state)
            : base((DLK)null, null, (BKK)null, state, instance, owner)
		{
		}

        public VFF(TDF owner, DKK instance, object state)
            : base((DLK)null, null, (BKK)null, state, instance, owner)
		{
		}
	}

}

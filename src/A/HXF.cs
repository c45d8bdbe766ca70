/*
 * Holds a device's folders (JXF), each with media items (MXF), and rebuilds them from the device
 * database. NHB queues a task whose callback, RefreshItems, does the rebuild: it refills the
 * category folders from media records, then merges stored folder rows with the folders already
 * held, keeping any that have a pending add or delete. AF and AB go the other way and gather
 * changed folders into one task for the device. syncState reports how the last refresh ended.
 */
namespace A
{
	using D;
	using I;
	using Q;
	using S;
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using ZALRELIN.Device;

	internal class HXF : DataItemList<JXF, LCI>, EHK, BHK, CHK, HWH, KCI, VGK
	{
		private SRF device;

		private MediaType mediaType;

		/// <summary>
		/// A category folder is built only when all bits of its flag are set here, and database
		/// records are requested with this mask.
		/// </summary>
		private MediaCategoryType categories;

		private ZGK syncState;

		private AHK flags = AHK.I;

		private DHK listKind = DHK.AB;

		#region Constructors

		public HXF(SRF device, MediaType mediaType, MediaCategoryType categories)
		{
			this.device = device;
			this.mediaType = mediaType;
			this.categories = categories;
		}

		#endregion

		/// <summary>
		/// The new folder is marked pending-add, so a later refresh keeps it even with no database
		/// row, provided its id is nonzero.
		/// </summary>
		public LCI I(string title)
		{
			JXF folder = new JXF(this, title);
			Add(folder);
			return folder;
		}

		public AGK Z(SyncCompletedHandler completed, object state)
		{
			ITK task = NHB(YGK.I, completed, state);
			this.syncState = ZGK.I;
			task.IB();
			return task;
		}

		public ITK NHB(YGK mode)
		{
			return NHB(mode, null, WZF.I);
		}

		/// <summary>
		/// The task is returned whatever device.PS.ajv.I yields for queuing it.
		/// </summary>
		public ITK NHB(YGK mode, SyncCompletedHandler completed, object state)
		{
			ITK task = ITK.VF<YGK>(string.Empty, new HUK<YGK>(RefreshItems), mode, completed, state);

			bool queued = this.device.PS.ajv.I(task);
			return task;
		}

		/// <summary>
		/// Synchronized locks this instance, so two refreshes of one list never interleave; the
		/// list's SyncRoot is locked separately further down.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private bool RefreshItems(ITK task, YGK mode)
		{
			this.syncState = ZGK.I;
			if (!this.device.PS.VC.I.EB)
			{
				this.flags = this.flags & ~AHK.Z;
			}
			else
			{
				this.flags = this.flags | AHK.Z;
			}

			// Mode YGK.Z skips the UE check and always proceeds; in any other mode UE on the
			// reader decides.
			bool proceed = true;
			BQF reader = new BQF(this.device, null, WZF.I);
			if (mode != YGK.Z)
			{
				proceed = task.UE(reader);
			}

			if (proceed)
			{
				// Paired with VC.AB in the finally block, which runs even when reading the
				// database throws.
				this.device.PS.VC.Z();

				try
				{
					using (XPF database = reader.VF)
					{
						if (database.I)
						{
							// Folders are indexed before the list is cleared: by nonzero id for
							// matching database rows, and by category for reuse, with the category
							// folders' items emptied so they can be refilled.
							Dictionary<long, JXF> existing = new Dictionary<long, JXF>();
							Dictionary<MediaCategoryType, JXF> categoryFolders = new Dictionary<MediaCategoryType, JXF>();
							{
								JXF current;
								foreach (LCI entry in (IEnumerable<LCI>) this)
								{
									current = VFG.I(entry);
									long currentId = current.TB;
									if (currentId != 0L)
									{
										existing[current.TB] = current;
									}

									if (current.PEB != 0)
									{
										categoryFolders[current.PEB] = current;
										current.HBB.ListClear();
									}
								}
							}

							// From here on a held folder comes back only if a row matches it, it
							// has a pending add or delete, or it is a category folder.
							base.ListClear();
							this.AddCategoryFolders(categoryFolders);

							// position does not restart per folder: two records for the first
							// category and one for the second get positions 0, 1 and 2.
							ICollection<APF.MediaRecord> records = database.AB(this.categories);
							int position = 0;
							{
								JXF target;
								MXF item;
								foreach (APF.MediaRecord record in records)
								{
									if ((record.MediaType & this.mediaType) != 0)
									{
										if (categoryFolders.TryGetValue(record.Category, out target))
										{
											item = new MXF(target, record.Id, position++);
											target.HBB.ListAdd(item);
											item.AU();
										}
									}
								}
							}
							{
								foreach (JXF categoryFolder in categoryFolders.Values)
								{
									categoryFolder.AU();
								}
							}
							ICollection<JXF.IXF> rows = database.DB();
							task.ZF();
							{
								object syncRoot = base.SyncRoot;
								System.Threading.Monitor.Enter(syncRoot);

								try
								{
									// When this is null, GetFolderItemIds creates the reader on
									// first use, and that same reader then serves every later row.
									LNF linkReader = WIG.I;
									foreach (JXF.IXF row in rows)
									{
										if (row.KB)
										{
											continue;
										}

										int index = 0;
										JXF folder;
										if (existing.TryGetValue(row.I, out folder))
										{
											// Folders with a pending add or delete are skipped
											// here and appended by the last loop, so they keep
											// their local state and items.
											if ((folder.OB & (QXH.IB | QXH.HB)) == 0)
											{
												// Only folders in state IWH.Z get their items
												// reloaded, linked ids included; folders in any
												// other state are re-added with their items
												// untouched.
												if (folder.FAB == IWH.Z)
												{
													folder.HBB.ListClear();
													ICollection<long> itemIds = this.GetFolderItemIds(database, row, ref linkReader);
													foreach (long itemId in itemIds)
													{
														MXF existingItem = new MXF(folder, itemId, index++);
														folder.HBB.ListAdd(existingItem);
														existingItem.AU();
													}

													base.ListAdd(folder);
													folder.AU();
												}
												else
												{
													base.ListAdd(folder);
												}
											}

											continue;
										}

										folder = new JXF(this, row);
										ICollection<long> newItemIds = database.FB(row.I);
										foreach (long newItemId in newItemIds)
										{
											MXF newItem = new MXF(folder, newItemId, index++);
											folder.HBB.ListAdd(newItem);
											newItem.AU();
										}

										base.ListAdd(folder);
										folder.AU();
									}

									foreach (KeyValuePair<long, JXF> pair in existing)
									{
										if ((pair.Value.OB & (QXH.IB | QXH.HB)) != 0)
										{
											base.ListAdd(pair.Value);
										}
									}
								}
								finally
								{
									System.Threading.Monitor.Exit(syncRoot);
								}
							}
						}
					}

					// Also reached when database.I is false, which leaves the list as it was.
					this.syncState = ZGK.AB;
					base.NHB();
				}
				catch (Exception)
				{
					this.syncState = ZGK.BB;
					throw;
				}
				finally
				{
					this.device.PS.VC.AB();
				}
			}
			else
			{
				this.syncState = ZGK.BB;
			}

			// False when UE refused the refresh; on an exception nothing is returned, because it
			// propagates.
			return this.syncState == ZGK.AB;
		}

		/// <summary>
		/// Re-adds the selected category folders in a fixed order, reusing those already in folders
		/// and creating the rest. id rises before every category, selected or not, so ids stay
		/// fixed from 1 to 8: with only MediaCategoryType.HB selected, its folder still gets id 3.
		/// New folders are put into folders so the record loop can find them.
		/// </summary>
		private void AddCategoryFolders(Dictionary<MediaCategoryType, JXF> folders)
		{
			long id = 0;
			id++;
			{
				MediaCategoryType category = MediaCategoryType.I;
				if ((this.categories & category) == category)
				{
					JXF folder;
					if (!folders.TryGetValue(category, out folder))
					{
						string title = BJN.I(VZF.I(169584), VZF.I(35114));
						folder = new JXF(this, id, title, category);
						folders.Add(category, folder);
					}

					base.ListAdd(folder);
				}
			}
			id++;
			{
				MediaCategoryType category = MediaCategoryType.Z;
				if ((this.categories & category) == category)
				{
					JXF folder;
					if (!folders.TryGetValue(category, out folder))
					{
						string title = BJN.I(VZF.I(146136), VZF.I(35160));
						folder = new JXF(this, id, title, category);
						folders.Add(category, folder);
					}

					base.ListAdd(folder);
				}
			}
			id++;
			{
				MediaCategoryType category = MediaCategoryType.HB;
				if ((this.categories & category) == category)
				{
					JXF folder;
					if (!folders.TryGetValue(category, out folder))
					{
						string title = BJN.I(VZF.I(146283), VZF.I(35456));
						folder = new JXF(this, id, title, category);
						folders.Add(category, folder);
					}

					base.ListAdd(folder);
				}
			}
			id++;
			{
				MediaCategoryType category = MediaCategoryType.FB;
				if ((this.categories & category) == category)
				{
					JXF folder;
					if (!folders.TryGetValue(category, out folder))
					{
						string title = BJN.I(VZF.I(146252), VZF.I(35394));
						folder = new JXF(this, id, title, category);
						folders.Add(category, folder);
					}

					base.ListAdd(folder);
				}
			}
			id++;
			{
				MediaCategoryType category = MediaCategoryType.BB;
				if ((this.categories & category) == category)
				{
					JXF folder;
					if (!folders.TryGetValue(category, out folder))
					{
						string title = BJN.I(VZF.I(146157), VZF.I(35212));
						folder = new JXF(this, id, title, category);
						folders.Add(category, folder);
					}

					base.ListAdd(folder);
				}
			}
			id++;
			{
				MediaCategoryType category = MediaCategoryType.CB;
				if ((this.categories & category) == category)
				{
					JXF folder;
					if (!folders.TryGetValue(category, out folder))
					{
						string title = BJN.I(VZF.I(146182), VZF.I(146219));
						folder = new JXF(this, id, title, category);
						folders.Add(category, folder);
					}

					base.ListAdd(folder);
				}
			}
			id++;
			{
				MediaCategoryType category = MediaCategoryType.GB;
				if ((this.categories & category) == category)
				{
					JXF folder;
					if (!folders.TryGetValue(category, out folder))
					{
						string title = BJN.I(VZF.I(169603), VZF.I(35272));
						folder = new JXF(this, id, title, category);
						folders.Add(category, folder);
					}

					base.ListAdd(folder);
				}
			}
			id++;
			{
				MediaCategoryType category = MediaCategoryType.JB;
				if ((this.categories & category) == category)
				{
					JXF folder;
					if (!folders.TryGetValue(category, out folder))
					{
						string title = BJN.I(VZF.I(146306), VZF.I(35518));
						folder = new JXF(this, id, title, category);
						folders.Add(category, folder);
					}

					base.ListAdd(folder);
				}
			}
		}

		/// <summary>
		/// Returns the stored item ids plus, for rows with EB set, any linked ids not already
		/// present. The merge runs only when the linked list is non-empty and its count differs
		/// from the stored count. A failure while reading links is logged, and the ids gathered so
		/// far are returned.
		/// </summary>
		private ICollection<long> GetFolderItemIds(XPF database, JXF.IXF row, ref LNF linkReader)
		{
			if (linkReader == null)
			{
				linkReader = new LNF(this.IGB, database.IB());
			}

			ICollection<long> ids = database.FB(row.I);
			try
			{
				if (row.EB)
				{
					List<long> linked = linkReader.ana(row.I);
					if (linked.Count > 0)
					{
						if (linked.Count != ids.Count)
						{
							foreach (long linkedId in linked)
							{
								if (!this.ContainsId(linkedId, ids))
								{
									ids.Add(linkedId);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				VPK.I(VZF.I(169632), ex);
			}

			return ids;
		}

		/// <summary>
		/// Linear scan that returns false for a null or empty collection and for any id of zero or
		/// less, so GetFolderItemIds appends such linked ids. Exceptions are logged and also yield
		/// false.
		/// </summary>
		private bool ContainsId(long id, ICollection<long> ids)
		{
			bool found = false;
			try
			{
				if (ids != null && ids.Count > 0)
				{
					if (id > 0L)
					{
						foreach (long current in ids)
						{
							if (id == current)
							{
								found = true;
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				VPK.I(ZAG.I(VZF.I(169683), ex.Message), UPK.I);
			}

			return found;
		}

		public AGK AB(SyncCompletedHandler completed, object state)
		{
			return this.AB(completed, null, state);
		}

		public AGK AB(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
		{
			ITK task = this.AF(completed, itemCompleted, state);
			this.device.OHB(task);

			return task;
		}

		/// <summary>
		/// Gathers each changed folder's AF sub-task into one RUK task without queuing it; AB is
		/// the method that queues it.
		/// </summary>
		public ITK AF(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object state)
		{
			RUK task = new RUK(completed, state);

			JXF[] changes = base.GetChanges();
			int index = 0;
			while (index < AGG.I(changes))
			{
				JXF folder = changes[index];
				task.GE.Add(folder.AF(itemCompleted, state));
				index++;
			}

			return task;
		}

		public JXF OD(long id)
		{
			JXF folder;

			foreach (LCI entry in (IEnumerable<LCI>)this)
			{
				folder = VFG.I(entry);
				if (folder.TB == id)
				{
					return folder;
				}
			}

			return null;
		}

		/// <summary>
		/// Calls GF on every item not in state IWH.IB, in any folder, whose media id KL equals id.
		/// </summary>
		public void NHB(long id)
		{
			JXF folder;

			{
				foreach (LCI entry in (IEnumerable<LCI>)this)
				{
					folder = VFG.I(entry);
					MXF item;

					foreach (OCI child in (IEnumerable<OCI>)folder.HBB)
					{
						item = WFG.I(child);
						if (item.FAB != IWH.IB)
						{
							if (item.KL == id)
							{
								item.GF();
							}
						}
					}
				}
			}
		}

		#region Properties

		public SRF IGB
		{
			get
			{
				return this.device;
			}
		}

		public DHK BB
		{
			get
			{
				return this.listKind;
			}
		}

		public ZGK SyncState
		{
			get { return this.syncState; }
		}

		public AHK CB
		{
			get { return this.flags; }
		}

		int VGK.SyncVersion
		{
			get { return base.SyncVersion; }
		}

		#endregion

		#region KCI Members

		bool KCI.QN(LCI item)
		{
			return base.Contains(item);
		}

		void KCI.Clear()
		{
			base.Clear();
		}

		bool KCI.RN(LCI item)
		{
			return base.Remove(item);
		}

		void KCI.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		/// <summary>
		/// Throws InvalidCastException unless id is a boxed long.
		/// </summary>
		LCI KCI.OD(object id)
		{
			return OD((long)id);
		}

		LCI KCI.get_SN(int index)
		{
			return base[index];
		}

		#endregion
	}
}

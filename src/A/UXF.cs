/*
 * Keeps the device's sync state: a task queue, the pending category changes, the playlists, and a
 * GUID key for each language. It forwards queue operations to the YUK queue and runs a clear-all
 * sequence. It also chooses which sync task to start from device flags and version.
 */
using ZALRELIN;

namespace A
{
	internal class UXF : WDI, FHK, System.IDisposable, VXH, NBI, PBI, DBI
	{
		private NYF connection;
		private CEI databaseConnection;
		private VXF syncingChanges;
		private WXF mediaPlaylists;
		private YUK taskQueue;

		internal System.String DefaultLibraryKey;
		internal System.String Z;
		internal System.String AB;
		internal System.String BB;

		private System.Collections.Generic.Dictionary<System.String, System.String> languageKeys;
		internal System.Int32 LibraryReferenceCount;
		internal System.Int32 PlaylistReferenceCount;

		internal System.Boolean isClearing;
		internal System.Collections.Generic.IList<System.String> KeyList;

		~UXF()
		{
			// The finalizer passes false and does nothing; only Dispose stops the task queue.
			RS(false);
		}

		public void Dispose()
		{
			RS(true);
			System.GC.SuppressFinalize(this);
		}

		private void RS(System.Boolean disposing)
		{
			if (disposing)
			{
				taskQueue.Z();
			}
		}

		internal System.String NHB(System.String langid, System.Boolean isLibrary)
		{
			// A non-empty langid wins. Otherwise the default language recorded by OHB is used,
			// library or playlist.
			if (!System.String.IsNullOrEmpty(langid)) return langid;

			if (isLibrary)
			{
				return Z;
			}
			return BB;
		}

		internal System.String OHB(System.String langid, System.Boolean isLibrary)
		{
			if (languageKeys == null)
			{
				languageKeys = new System.Collections.Generic.Dictionary<System.String, System.String>();
			}

			// Null and empty share one key. Lookups are case-sensitive, while the special-language
			// test below ignores case.
			if (langid == null) langid = System.String.Empty;
			System.String value;
			if (!languageKeys.TryGetValue(langid, out value))
			{
				value = System.Guid.NewGuid().ToString().ToUpper();
				// The first language other than the special one sets the default. For example,
				// OHB("en", true) makes a GUID G, sets DefaultLibraryKey to G and Z to "en". A
				// later OHB("en", false) returns G and leaves AB unset.
				if (!System.String.Equals(langid, VZF.I(170398), System.StringComparison.OrdinalIgnoreCase))
				{
					if (isLibrary)
					{
						if (System.String.IsNullOrEmpty(DefaultLibraryKey))
						{
							DefaultLibraryKey = value;
							Z = langid;
						}
					}
					else
					{
						if (System.String.IsNullOrEmpty(AB))
						{
							AB = value;
							BB = langid;
						}
					}
				}
				languageKeys.Add(langid, value);
			}

			if (System.String.IsNullOrEmpty(value))
			{
				if (isLibrary) value = DefaultLibraryKey;
				else value = AB;
			}

			return value;
		}

		public System.Boolean WE
		{
			get
			{
				return taskQueue.Z;
			}
		}

		public System.Int32 XE
		{
			get
			{
				return -1;
			}
		}

		public System.Boolean TE()
		{
			// Always reports true; the count from the queue is not checked.
			System.Int32 count = taskQueue.Z();
			return true;
		}

		public void UE()
		{
			taskQueue.Z();
		}

		public AGK VE()
		{
			// -1 is passed as maxCount.
			return VE(-1, null, WZF.I);
		}

		public AGK VE(ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken)
		{
			return this.taskQueue.Z(-1, asyncCompleted, userToken);
		}

		public AGK VE(System.Int32 maxCount, ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken)
		{
			return this.taskQueue.Z(maxCount, asyncCompleted, userToken);
		}

		internal void NHB(ITK task)
		{
			taskQueue.Z(task);
		}

		internal void OHB(ITK task)
		{
			taskQueue.AB(task);
		}

		public AGK NHB(ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken)
		{
			return taskQueue.AB(asyncCompleted, userToken);
		}

		private System.Boolean CommitPendingChanges(ITK task, System.Object userToken)
		{
			// Saves only when the queue's BB count is positive; the userToken argument is not
			// passed on.
			if (taskQueue.BB > 0)
			{
				return SavePendingProperties(task, WZF.I);
			}
			return true;
		}

		private System.Boolean SavePendingProperties(ITK task, System.Object userToken)
		{
			syncingChanges.NHB();

			System.Boolean completed = true;
			System.Collections.Generic.ICollection<MUF> libProps = taskQueue.Z<MUF>();
			if (libProps.Count > 0)
			{
				// Runs the RUF save as a subtask and reports its result. No MUF entries means
				// true.
				completed = task.UE(new RUF(this, libProps, null, WZF.I), 1d);
			}
			return completed;
		}

		public AGK XB(System.Boolean executedAtClearAsync, ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken)
		{
			RUK task = new RUK(asyncCompleted, userToken);
			if (executedAtClearAsync)
			{
				// With executedAtClearAsync set, a non-idle change set first gets a sync task, so
				// the clear runs after it.
				if (syncingChanges.SyncState != ZGK.Idle)
				{
					task.VF(syncingChanges.NHB(false, null, WZF.I));
				}
			}
			task.VF(new ITK(new USK(ClearAll), WZF.I));
			bool beRunning = task.IB();
			return task;
		}

		public AGK XB(ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken)
		{
			return XB(true, asyncCompleted, userToken);
		}

		private System.Boolean ClearAll(ITK task, System.Object userToken)
		{
			if (syncingChanges.SyncState == ZGK.Idle && syncingChanges.Count == 0)
			{
				// Nothing pending and PO zero: the clear is skipped and reports success.
				if (PO == 0) return true;
			}

			isClearing = true;
			bool doClear = TE();
			syncingChanges.Clear();
			taskQueue.Z(new QUF(this, null, WZF.I));
			// Waits on the queued work; ClearAll_Completed then resets isClearing and the states.
			return task.VE(VE(new ZALRELIN.Device.SyncCompletedHandler(ClearAll_Completed), WZF.I));
		}

		private void ClearAll_Completed(System.Object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			syncingChanges.NHB();
			isClearing = false;
			// Success accepts the changes and clears the playlists, setting both to Idle. Failure
			// marks only the change set Cancelled.
			if (e.Result == IHK.Succeeded)
			{
				syncingChanges.AcceptChanges();
				mediaPlaylists.ListClear();

				int count = ((FTB)syncingChanges).NHB();
				syncingChanges.SyncState = ZGK.Idle;
				mediaPlaylists.SyncState = ZGK.Idle;
			}
			else
			{
				syncingChanges.SyncState = ZGK.Cancelled;
			}
		}

		public AGK HCB(QBI option, ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken)
		{
			// Returns null for the Data option, or when the connection's VC.I.AB is set.
			if (option != QBI.Data)
			{
				if (!connection.VC.I.AB)
				{
					CPF task = new CPF(this.connection, asyncCompleted, userToken);
					bool succeed = task.IB();
					return task;
				}
			}
			return null;
		}

		public AGK YB(OBI option, ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken)
		{
			switch (option)
			{
				case OBI.Category:
				case OBI.CategoryAndFile:
					if (syncingChanges.SyncState == ZGK.Idle)
					{
						// An idle change set gets a TTK built with true instead of a new sync
						// task.
						return new TTK(true, asyncCompleted, userToken);
					}
					return syncingChanges.Z(asyncCompleted, userToken);
				case OBI.File:
					// The pre-clear sync step runs only on devices with major version below 6;
					// version 5 gives true.
					return XB((this.connection.SC.IU.Major < 6), asyncCompleted, userToken);
				default:
					throw new System.ArgumentOutOfRangeException(VZF.I(4948));
			}
		}

		public AGK ZB(OBI option, ZALRELIN.Device.SyncCompletedHandler asyncCompleted, System.Object userToken)
		{
			if (option != OBI.None)
			{
				// For example, Category with AB false gives clearAsync true. When BB is true, a
				// CPF starts. File gets NSF only when BB is false, otherwise null.
				System.Boolean clearAsync = !this.connection.VC.I.AB && !(option == OBI.File);
				if (!this.connection.VC.I.BB)
				{
					NSF task = new NSF(this.connection, clearAsync, asyncCompleted, userToken);
					bool succeed = task.IB();
					return task;
				}
				else if (clearAsync)
				{
					CPF task = new CPF(this.connection, asyncCompleted, userToken);
					bool succeed = task.IB();
					return task;
				}
			}
			return null;
		}

		internal System.Boolean d_
		{
			get { return isClearing; }
		}

		public NYF PS
		{
			get { return connection; }
		}

		public System.Int32 PO
		{
			get
			{
				// Returns WO.Z while WO.CB is false. Otherwise: the sum of every folder's HBB
				// count when changes are idle, the playlist count when playlists are idle, or 0.
				if (!syncingChanges.WO.CB)
				{
					return syncingChanges.WO.Z;
				}

				if (syncingChanges.SyncState == ZGK.Idle)
				{
					int count = 0;
					AYF folder;
					foreach (BEI obj in (System.Collections.Generic.IEnumerable<BEI>)syncingChanges)
					{
						// Every entry is cast to AYF; any other type throws.
						folder = (AYF)obj;
						count += folder.HBB.Count;
					}
					return count;
				}
				else if (mediaPlaylists.SyncState == ZGK.Idle)
				{
					return mediaPlaylists.Count;
				}
				return 0;
			}
		}

		AEI WDI.DBB
		{
			get { return syncingChanges; }
		}

		public VXF DBB
		{
			get { return syncingChanges; }
		}

		ZDI WDI.EBB
		{
			get { return EBB; }
		}

		public WXF EBB
		{
			get { return mediaPlaylists; }
		}

		public CEI IC
		{
			get { return databaseConnection; }
		}

		public System.String[] GC
		{
			get { return TRF.I; }
		}

		public AXH HC
		{
			get { return RQI.AB(connection.SC.ScreenSize, ZALRELIN.Device.MediaType.Video, TUD.ResolutionDvd); }
		}

		WXH VXH.IC
		{
			get { return WXH.InternalAttributes; }
		}

		/// <summary>
		/// Handlers given to TO are dropped and never called.
		/// </summary>
		public event XDI TO {
            add { }
            remove { }
        }

        public EEI LO(System.String name, System.String fileName, GEI dataType, ZALRELIN.Device.SyncCompletedHandler asyncCompleted, out AGK archiveTask)
        {
            // Always throws; no archive entry is created.
            throw new System.NotSupportedException();
        }
    }
}

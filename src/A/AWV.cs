/*
 * AWV is the device calendar store. It holds a calendar list (ZWV) and a reminder list (HWV),
 * tracks an overall sync state, and runs queued work through a JAN task queue. Loading clears both
 * lists and runs three steps in order: a PQV task, a device-side BW step, then a WQV task that
 * refreshes the local database file. Reset and save tasks put an internal handler ahead of the
 * caller's callback, so the lists are cleared or accepted before the caller is told. Save tasks
 * from lists and items are queued through AU and later run together by ExecuteQueue.
 */
using System;
using ZALRELIN.Device;
namespace A
{
	/// <summary>
	/// The device calendar class.
	/// </summary>
	internal class AWV : CIN, SIP, PJP, LRN, HIN, FIN
	{
		private OJV device;
		private ZWV calendars;
		private HWV reminders;
		private EIN syncState;
		private JAN taskQueue;
		
		///	<summary>
		/// Loads the calendar database of the device.
		/// </summary>
		public XJN I(ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			// Starts the task at once with PL. JU returns the same kind of task unstarted, for
			// callers that queue it or start it themselves.
			YMN task = JU(false, callback, state);
			
			task.PL();
			return task;
		}
		///	<summary>
		/// Creates the task that loads the calendar database of the device.
		/// </summary>
		public YMN JU(bool forceDownload, ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			return new YMN(new OMN(LoadDatabase), forceDownload, callback, state);
		}
		/// <summary>
		/// LoadDatabase casts its state argument to bool, so whatever reaches it as state must be a
		/// boxed bool, never null.
		/// </summary>
		private bool LoadDatabase(YMN task, object state)
		{
			// Holding the calendar list's SyncRoot for the whole reload means any other code that
			// locks that root never sees the lists half-loaded.
			lock (KQ.SyncRoot)
			{
				syncState = EIN.Syncing;
				
				bool forceDownload = (bool) state;
				bool succeeded = false;
				
				// Clear up the existing lists.
				
				FQ.ListClear();
				// The lists are emptied first so reloaded items are not added on top of the old
				// ones.
				KQ.ListClear();

				// The result of this first step is kept in loaded. Later it can rescue the overall
				// result if the WQV step fails.
				bool loaded = task.NB(new PQV(this, null, OAV.I), (string) null, IAN.EstimatingRemainTime, 0.05);
				
				// If this device step fails, the WQV step is skipped and succeeded stays false,
				// whatever loaded holds.
				succeeded = device.BW.JU(task, 0.9);
				if (succeeded)
				{
					// The WQV result is ORed with loaded. Example: loaded true, device step true,
					// WQV false gives true. Loaded true with the device step false gives false.
					succeeded = task.NB(new WQV(this, forceDownload, null, OAV.I), (string) null, IAN.EstimatingRemainTime, task.EV) || loaded;
				}

				// Update our version stamp to reset our modified flag.

				FQ.AcceptChanges();
				KQ.AcceptChanges();
				
				// The state is Synced only when the returned value is true.
				syncState = succeeded ? EIN.Synced : EIN.Syncfailed;
				
				return succeeded;
			}
		}
		public XJN SW(ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			ZALRELIN.Device.SyncCompletedHandler
			
				handler = new ZALRELIN.Device.SyncCompletedHandler(OnResetCompleted);
			
			// Delegate.Combine invokes in order, so OnResetCompleted updates the lists before the
			// caller's callback runs. A null callback leaves only the internal handler.
			handler = PAV.I(Delegate.Combine(handler, callback)) as ZALRELIN.Device.SyncCompletedHandler;

			YMN task = new SQV(this, handler, state);

			task.PL();
			return task;
		}
		/// <summary>
		/// A result of PRN.C empties both lists and marks the store Synced. Any other result marks
		/// it Syncfailed and leaves the lists as they were.
		/// </summary>
		private void OnResetCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			if (e.Result == PRN.C)
			{
				FQ.ListClear();
				KQ.ListClear();

				syncState = EIN.Synced;
			}
			else
			{
				syncState = EIN.Syncfailed;
			}
		}

		public XJN XW(SJP mode, ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			// Mode V returns an already-successful VJN. Mode S returns the same unless the store
			// is not yet Synced, in which case it starts a load. Mode F starts a reset. Any other
			// value throws.
			switch (mode)
			{
				case SJP.V :
					return new VJN(true, callback, state);
				case SJP.S :
					if (SyncState == EIN.Synced)
					{
						return new VJN(true, callback, state);
					}
					
					return this.I(callback, state);
				case SJP.F :
					return SW(callback, state);
				default :
					throw new System.ArgumentOutOfRangeException(DAV.I(4555));
			}
		}

		public XJN NW(SJP mode, ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			// Only devices whose VH major version is 8 or higher, asked in mode S, get a ZLL task.
			// Every other case returns null, so callers must handle a null task.
			if (device.AW.VH.Major >= 8)
			{
				if (mode == SJP.S)
				{
					ZLL

						task = new ZLL(device.ZW, callback, state);
					
					task.PL();
					return task;
				}
			}

			return null;
		}

		public UIN WL
		{
			get
			{
				return UIN.One;
			}
		}
		
		public XJN LL(ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			// OnSaveCompleted is placed ahead of the caller's callback, so the caller sees lists
			// whose changes are already accepted.
			XQV
				
				task = new XQV(this, PAV.I(Delegate.Combine(new ZALRELIN.Device.SyncCompletedHandler(OnSaveCompleted), callback)) as ZALRELIN.Device.SyncCompletedHandler, state);

			task.PL();
			return task;
		}
		/// <summary>
		/// Changes are accepted only when the result is PRN.C. After a failure the edits stay
		/// pending and a later save picks them up again.
		/// </summary>
		private void OnSaveCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			if (e.Result == PRN.C)
			{
				FQ.AcceptChanges();
				KQ.AcceptChanges();
			}
		}
		public ZWV KQ
		{
			get
			{
				return calendars;
			}
		}
		public HWV FQ
		{
			get
			{
				return reminders;
			}
		}
		IIP SIP.FQ
		{
			get
			{
				return reminders;
			}
		}
		RIP SIP.KQ
		{
			get
			{
				return calendars;
			}
		}
		public OJV Device
		{
			get
			{
				return device;
			}
		}
		public EIN SyncState
		{
			get
			{
				return syncState;
			}
		}
		public int SyncVersion
		{
			get
			{
				// Sums the two lists' AU counters. Example: calendars at 3 and reminders at 5 give
				// 8, and a change in either list changes the total.
				return ((PKQ) KQ).AU + ((PKQ) FQ).AU;
			}
		}

		public KIN DL
		{
			get
			{
				return KIN.L;
			}
		}

		/// <summary>
		/// Both OM and PM forward to the queue's I(); OM always reports true.
		/// </summary>
		public bool OM()
		{
			taskQueue.I();
			return true;
		}
		public void PM()
		{
			taskQueue.I();
		}
		/// <summary>
		/// Synchronizes changed items.
		/// </summary>
		/// 
		///	<returns>
		///	The task object.
		///	</returns>
		public XJN SM()
		{
			return SM(null, OAV.I);
		}
		/// <summary>
		/// Synchronizes changed items.
		/// </summary>
		/// 
		/// <param name="callback">
		///	A callback that is called no matter what the result is when the
		///	task has been completed.
		///	</param>
		/// <param name="state">
		/// User-generated item to be passed to the callback.
		///	</param>
		///	<returns>
		///	The task object.
		///	</returns>
		public XJN SM(ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			return taskQueue.I(callback, state);
		}

		/// <summary>
		/// Lists and items hand their save and load tasks to AU, which adds them to the queue for
		/// ExecuteQueue to run later.
		/// </summary>
		internal void JU(YMN task)
		{
			taskQueue.I(task);
		}
		internal void AU(YMN task)
		{
			taskQueue.Z(task);
		}
		internal XJN JU(YMN task, ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			return taskQueue.I(task, callback, state);
		}
		public XJN JU(ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			return taskQueue.Z(callback, state);
		}

		/// <summary>
		/// An empty queue counts as success without doing anything. Otherwise the queue is executed
		/// with the default state OAV.I.
		/// </summary>
		private bool ProcessQueue(YMN task, object state)
		{
			if (taskQueue.DL > 0)
				return this.ExecuteQueue(task, OAV.I);

			return true;
		}
		private bool ExecuteQueue(YMN task, object state)
		{
			bool succeeded = true;

			// Queued tasks are pulled out by type: per-item save tasks (NQV) and list load tasks
			// (BOL).
			NQV[] itemTasks = taskQueue.I<NQV>();
			BOL[] loadTasks = taskQueue.I<BOL>();
			
			if (itemTasks.Length > 0)
			{
				// All item tasks are folded into one XQV batch, which runs with a weight of 1.
				XQV batch = new XQV(this, null, OAV.I);
				batch.YV(itemTasks);
				succeeded = task.NB(batch, 1d);
			}
			if (loadTasks.Length > 0)
			{
				// A single device connection is shared by every load task. If DL() or the
				// database's WL reports false, all load tasks are skipped and succeeded keeps the
				// batch result.
				using (DOL connection = new DOL(device.ZW))
				{
					if (((VOL) connection).DL())
					{
						using (LOL database = connection.QL)
						{
							if (database.WL)
							{
								foreach (BOL loadTask in loadTasks)
								{
									// Each load task is given the open connection before it runs,
									// so it does not open its own.
									loadTask.YV = connection;
									
									// With &=, one failed load makes the whole result false, yet
									// the remaining load tasks still run.
									succeeded &= task.NB(loadTask);
								}
							}
						}
					}
				}
			}

			return succeeded;
		}
		public int BM
		{
			get
			{
				return -1;
			}
		}
	}
}

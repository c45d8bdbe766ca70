/*
 * HWV is the reminder list of an AWV, holding TWV items bound to that owner. Its load task is a
 * PQV whose OnLoadCompleted handler runs before the caller's callback. That handler records the
 * list's own state and copies it onto the calendar list. A save builds a QAN with one NQV per
 * changed reminder. Load and save tasks are queued on the owner with AU rather than started.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
namespace A
{
	internal class HWV : DataItemList<TWV, XIP>, IIP, DRN, CIN, HIN, FIN
	{
		private AWV owner;
		private EIN syncState;

		internal HWV(AWV owner)
		{
			this.owner = owner;
		}
		/// <summary>
		/// Resets the state to None and empties the list.
		/// </summary>
		internal void JU()
		{
			syncState = EIN.None;
			ListClear();
		}
		
		public UIN WL
		{
			get
			{
				return UIN.One;
			}
		}

		public EIN SyncState
		{
			get
			{
				return syncState;
			}
			internal set
			{
				syncState = value;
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
		/// The new reminder is added to the list at once and returned for the caller to fill in.
		/// </summary>
		public XIP Z()
		{
			XIP reminder = new TWV(owner);
			
			Add((TWV) reminder);
			return reminder;
		}
		
		/// <summary>
		/// Linear search by NL. It returns the first match, or null when no reminder has that id.
		/// </summary>
		public XIP UQ(int id)
		{
			foreach (TWV reminder in (IEnumerable<XIP>) this)
			{
				if (reminder.NL == id)
					return reminder;
			}
			
			return null;
		}
		
		/// <summary>
		/// Queues the load task on the owner; nothing runs until the owner's queue is executed.
		/// </summary>
		public XJN I(ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			YMN task = JU(callback, state) as YMN;
			
			owner.AU(task);

			return task;
		}
		///	<param name="callback">
		///	A method to be called no matter what the task being done.
		///	</param>
		///	<param name="state">
		///	A user object to be passed to the callback via event arguments.
		///	</param>		
		public BOL JU(ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			PQV
				
				task = new PQV(owner, PAV.I(Delegate.Combine(new ZALRELIN.Device.SyncCompletedHandler(OnLoadCompleted), callback)) as ZALRELIN.Device.SyncCompletedHandler, state);

			return task;
		}
		
		/// <summary>
		/// Copying the state onto the calendar list keeps both lists reporting the same state after
		/// a load.
		/// </summary>
		private void OnLoadCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			if (e.Result == PRN.C)
				syncState = EIN.Synced;
			else
				syncState = EIN.Syncfailed;
			
			owner.KQ.SyncState = syncState;
		}

		public XJN LL(ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			// Saves with no per-item callback.
			return LL(callback, null, state);
		}
		public XJN LL(ZALRELIN.Device.SyncCompletedHandler callback, SyncItemCompletedHandler itemCallback, object state)
		{
			YMN task = JU(callback, itemCallback, state);
			
			owner.AU(task);

			return task;
		}
		/// <summary>
		/// GetChanges is read once here, so reminders edited after this call are not in the batch.
		/// With no changes the QAN holds no tasks. Every NQV gets the same state object.
		/// </summary>
		public YMN JU(ZALRELIN.Device.SyncCompletedHandler callback, SyncItemCompletedHandler itemCallback, object state)
		{
			QAN tasks = new QAN(callback, state);
			TWV[] changes = GetChanges();

			for (int index = 0; index < changes.Length; index++)
			{
				TWV reminder = changes[index];

				tasks.YV(new NQV(reminder, itemCallback, state));
			}

			return tasks;
		}

		void IIP.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		XIP IIP.get_DR(int index)
		{
			return this[index];
		}
		/// <summary>
		/// AWV.SyncVersion adds this counter to the calendar list's.
		/// </summary>
		int HIN.SyncVersion
		{
			get
			{
				return this.AU;
			}
		}
	}
}

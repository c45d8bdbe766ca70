/*
 * ZWV is the calendar list of an AWV, holding GWV entries bound to that owner. Its load task is a
 * PQV whose OnLoadCompleted handler runs before the caller's callback. That handler sets this
 * list's state and copies it onto the reminder list. A save builds a QAN with one NQV per changed
 * calendar. Load and save tasks are queued on the owner with AU rather than started.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
namespace A
{
	internal class ZWV : DataItemList<GWV, JIP>, RIP, DRN, CIN, HIN, FIN
	{
		private EIN syncState;
		private AWV owner;

		internal ZWV(AWV owner)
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
		
		/// <summary>
		/// Marks the list Synced only on PRN.C; any other result leaves the state untouched.
		/// </summary>
		private void OnCompleted(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == PRN.C)
				syncState = EIN.Synced;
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
		/// The new calendar is added at once and returned for the caller to fill in.
		/// </summary>
		public JIP Z()
		{
			JIP calendar = new GWV(owner);
			
			Add((GWV) calendar);
			return calendar;
		}
		
		JIP RIP.UQ(int id)
		{
			return UQ(id);
		}
		
		/// <summary>
		/// Linear search by NL. It returns the first match, or null when no calendar has that id.
		/// </summary>
		public GWV UQ(int id)
		{
			foreach (GWV calendar in (IEnumerable<JIP>) this)
			{
				if (calendar.NL == id)
					return calendar;
			}
			
			return null;
		}
		
		/// <summary>
		/// Queues the load task on the owner; it runs when the owner's queue is executed.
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
		
		private void OnLoadCompleted(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == PRN.C)
				syncState = EIN.Synced;
			else
				syncState = EIN.Syncfailed;

			// Copying the state onto the reminder list keeps both lists reporting the same state
			// after a load.
			owner.FQ.SyncState = syncState;
		}
		
		public XJN LL(ZALRELIN.Device.SyncCompletedHandler callback, object state)
		{
			return LL(callback, null, state);
		}
		public XJN LL(ZALRELIN.Device.SyncCompletedHandler callback, SyncItemCompletedHandler itemCallback, object state)
		{
			YMN task = JU(callback, itemCallback, state);
			
			owner.AU(task);

			return task;
		}
		/// <summary>
		/// GetChanges is read once here, so calendars edited later are not in this batch. With no
		/// changes the QAN holds no tasks.
		/// </summary>
		public YMN JU(ZALRELIN.Device.SyncCompletedHandler callback, SyncItemCompletedHandler itemCallback, object state)
		{
			QAN tasks = new QAN(callback, state);
			GWV[] changes = GetChanges();

			for (int index = 0; index < changes.Length; index++)
			{
				GWV calendar = changes[index];

				tasks.YV(new NQV(calendar, itemCallback, state));
			}

			return tasks;
		}

		void RIP.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		JIP RIP.get_DR(int index)
		{
			return this[index];
		}
		/// <summary>
		/// AWV.SyncVersion adds this counter to the reminder list's.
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

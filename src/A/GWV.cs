/*
 * GWV is a calendar entry owned by an AWV, with its own alarm list (EWV) and tag list (CWV). CQ
 * copies another JIP's fields into it and rebuilds its alarms. LL wraps the entry in an NQV save
 * task and queues it on the owner instead of running it.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
namespace A
{
	internal class GWV : DJP<LJP>, JIP, QRN, MIP, IKQ, XJP, QRP, WRN
	{
		private AWV owner;
		private EWV alarms;
		private CWV tags;

		private static Comparison<HIP> alarmComparison;

		/// <summary>
		/// Each new entry stores a value from a Guid-seeded Random in QT.DL.
		/// </summary>
		public GWV(AWV owner)
		{
			this.owner = owner;
			
			alarms = new EWV();
			tags = new CWV();

			((XKQ<LJP>) this).QT.DL = new System.Random(System.Guid.NewGuid().GetHashCode()).Next();
		}
		
		///	<param name="callback">
		///	A method to be called no matter what the task being done. Can be null.
		///	</param>
		///	<param name="state">
		///	A user object to be passed to the callback via event arguments.
		///	</param>		
		public XJN LL(SyncItemCompletedHandler callback, object state)
		{
			YMN
				
				task = this.JU(callback, state);

			// The task only joins the owner's queue here; it runs when the queue is executed.
			owner.AU(task);

			return task;
		}
		internal YMN JU(SyncItemCompletedHandler callback, object state)
		{
			return new NQV(this, callback, state);
		}
		
		public void CQ(object source)
		{
			JIP item = source as JIP;
			
			if (item != null)
			{
				NL = item.NL;

				RT = item.RT;
				MT = item.MT;
				DW = item.DW;
				VT = item.VT;
				BT = item.BT;
				ZT = item.ZT;
				OT = item.OT;
				PT = item.PT;
				XT = item.XT;
				// IT takes DateTime.MinValue whenever the CAV.I check of the source value against
				// MinValue holds; otherwise the source value is copied.
				IT = !CAV.I(item.IT, System.DateTime.MinValue) ? item.IT : System.DateTime.MinValue;

				MV = item.MV;
				JV = item.JV;
				FN = item.FN;
				// TT is true only when the source has a non-null, non-empty alarm list.
				TT = item.VB != null ? item.VB.Count > 0 : false;
				GT = item.GT;
				RO = item.RO;
				AT = item.AT;
				HT = item.HT;
				NT = item.NT;
				KT = item.KT;
				YT = item.YT;
				ET = item.ET;

				// Add the existing alarms.

				if (item.VB != null && item.VB.Count > 0)
				{
					// Sorting a copy leaves the source's alarm list in its original order.
					List<HIP>
						
						sorted = new List<HIP>(item.VB);

					// The comparison delegate is created on first use and cached in the static
					// field.
					sorted.Sort(alarmComparison ?? (alarmComparison = CompareAlarms));
					
					foreach (HIP alarm in sorted)
					{
						// PB is multiplied by 60 because EWV.Z takes seconds. Example: PB 15
						// becomes a 900-second alarm.
						alarms.Z(alarm.PB * 60L);
					}
				}
			}
		}

		public GIP VB
		{
			get
			{
				return alarms;
			}
		}
		public TIP OB
		{
			get
			{
				return tags;
			}
		}

		/// <summary>
		/// Compares second against first, which sorts descending. Alarms with PB 5 and 30 come out
		/// as 30, then 5.
		/// </summary>
		private static int CompareAlarms(HIP first, HIP second)
		{
			long
				
				offset = second.PB;

			return offset.CompareTo(first.PB);
		}
	}
}

/*
 * TWV is a reminder item bound to an AWV. The basic constructor gives it a random id. One
 * constructor fills it from a CalendarRecord; another replaces its data wholesale. LL wraps it in
 * an NQV save task queued on the owner. CQ copies only NL and DW from another XIP.
 */
using System;
using ZALRELIN.Device;
namespace A
{
	internal class TWV : CMP<UMP>, XIP, QRN, NIP, IKQ, XJP, WRN
	{
		private AWV owner;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private bool isLocal;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private bool isReminder;

		public TWV(AWV owner)
		{
			this.owner = owner;
			((XKQ<UMP>) this).QT.id = new System.Random(Guid.NewGuid().GetHashCode()).Next();
		}
		
		/// <summary>
		/// The record's title fills both DW and MV, and JV comes from the DAV table. Items built
		/// this way are marked local and not reminders.
		/// </summary>
		internal TWV(AWV owner, ZALRELIN.Device.IOS.Calendars.CalendarRecord record) : this(owner)
		{
			this.owner = owner;
			NL = record.I;
			DW = record.title;
			MV = record.title;
			JV = DAV.I(4570);
			IsLocal = true;
			IsReminder = false;
		}

		/// <summary>
		/// Replacing QT discards the random id that this(owner) just assigned, so the id comes from
		/// the supplied data.
		/// </summary>
		internal TWV(AWV owner, UMP data) : this (owner)
		{
			((XKQ<UMP>) this).QT = data;
		}

		public bool IsLocal
		{
			get
			{
				return isLocal;
			}
			set
			{
				isLocal = value;
			}
		}
		public bool IsReminder
		{
			get
			{
				return isReminder;
			}
			set
			{
				isReminder = value;
			}
		}

		public XJN LL(SyncItemCompletedHandler callback, object state)
		{
			YMN
				
				task = this.JU(callback, state);

			owner.AU(task);

			return task;
		}
		internal YMN JU(SyncItemCompletedHandler callback, object state)
		{
			return new NQV(this, callback, state);
		}

		/// <summary>
		/// Only NL and DW are copied; other fields keep their values, and a non-XIP source changes
		/// nothing.
		/// </summary>
		public void CQ(object source)
		{
			XIP item = source as XIP;
			
			if (item != null)
			{
				this.NL = item.NL;
				DW = item.DW;
			}
		}
	}
}

/*
 * Event data that carries the ICommand which raised an event and a settable Cancel flag; Cancel
 * starts false unless the two-argument constructor sets it.
 */
using System;

namespace ZALRELIN.Device.IOS
{
	public class CommadExecuteArgs : EventArgs
	{
		bool m_bCancel;
		ICommand sender;

		internal CommadExecuteArgs(ICommand sender)
		{
			m_bCancel = false;
			this.sender = sender;
		}

		internal CommadExecuteArgs(bool cancel, ICommand sender)
		{
			m_bCancel = cancel;
			this.sender = sender;
		}
		public bool Cancel
		{
			get { return m_bCancel; }
			set { m_bCancel = value; }
		}

		public ICommand Commmad
		{
			get { return sender; }
		}
	}
}

/*
 * Sends request items to a device over an encrypted byte transport, either on the caller's thread
 * or queued on a shared Synchronizer. Each item writes its request as UTF-8 XML. The bytes go
 * through ENCRYPT and Send, and any reply is decrypted, cleaned and handed back to the item as an
 * XmlReader. Each return from DirectSend follows a call to the item's Receive, with a null reader
 * on cancel, disconnect or failure. Subclasses supply the connection state, the transport and the
 * cipher.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.ComponentModel;

using ZALRELIN.Utils;

namespace ZALRELIN.Device.IOS.SmartPhone
{
	public abstract class SessionBase : ISession, IDisposable
	{
		Synchronizer worker;
		protected bool isDisposed = false;

		private SendItemCancelHandler SendingEvent;
		public event SendItemCancelHandler Sending
		{
			add { SendingEvent += value; }
			remove { SendingEvent -= value; }
		}

		/// <summary>
		/// An inactive worker is started here, and this session hooks its TaskExecuting so that
		/// queued commands can be vetoed just before they run.
		/// </summary>
		public SessionBase(Synchronizer worker)
		{
			this.worker = worker;
			if (worker != null)
			{
				if (!worker.IsActive)
					worker.Start();
				worker.TaskExecuting += Worker_TaskExecuting;
			}
		}

		#region Worker Run
		/// <summary>
		/// With no worker, the result is that of the actual send; with a worker, true only means
		/// the item was queued, and its outcome arrives later through the item's Receive.
		/// </summary>
		public bool Send(ISendItem item)
		{
			if (worker == null)
				return DirectSend(item);
			if (!worker.IsActive)
				throw new InvalidOperationException("Synchronizer must be Active");

			SendCommand cmd = new SendCommand(this, item);
			worker.BeginInvoke(cmd);

			return true;
		}

		/// <summary>
		/// A fresh command can find the queued one because SendCommand.Equals compares only the
		/// wrapped items, not the sessions.
		/// </summary>
		public void RemoveItem(ISendItem sendTask) {
			if (worker != null) 
				worker.RemoveInvoke(new SendCommand(this, sendTask));
		}
		#endregion

		private class SendCommand : ICommand
		{
			SessionBase session;
			ISendItem item;

			public SendCommand(SessionBase session, ISendItem item)
			{
				this.session = session;
				this.item = item;
			}

			public ISendItem CmdItem
			{
				get { return item; }
			}

			public SessionBase Session
			{
				get { return session; }
			}

			public void Execute()
			{
				session.DirectSend(item);
			}

			public override bool Equals(object obj)
			{
				SendCommand cmd = obj as SendCommand;
				if (cmd != null)
					return cmd.item.Equals(item);
				return false;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		} 

		protected virtual void onSending(SendItemCancelEventArgs arg)
		{
			SendItemCancelHandler sendHandler = SendingEvent;
			if (sendHandler != null)
				sendHandler(this, arg);
		}

		public abstract bool Connected
		{
			get;
		}
		abstract public void Start();
		abstract public void Stop();

		protected abstract bool AutoWaitReceive
		{
			get;
		}

		/// <summary>
		/// Gives the item the session, then lets BeginSend cancel the send before any XML is
		/// written.
		/// </summary>
		private bool DirectSend(ISendItem item)
		{
			item.Session = this;
			CancelEventArgs arg = new CancelEventArgs(false);
			item.BeginSend(this, arg);

			// Cancelled or disconnected sends are told with a null reader and return false.
			if (arg.Cancel || !Connected)
			{
				item.Receive(this, null);
				return false;
			}

			using (MemoryStream sendStream = new MemoryStream())
			{
				XmlWriterSettings xwSet = new XmlWriterSettings();
				xwSet.Encoding = new UTF8Encoding(false);
				xwSet.Indent = true;
				xwSet.CheckCharacters = false;
				XmlWriter xw = XmlWriter.Create(sendStream, xwSet);
				item.Send(this, xw);
				xw.Flush();
				byte[] buffer = ENCRYPT(sendStream.ToArray());

				// When AutoWaitReceive is true, a failed Send still goes on to wait for a reply.
				if (!Send(buffer) && !AutoWaitReceive)
				{
					item.Receive(this, null);
					return false;
				}
				byte[] receiveStream = null;
				if (Receive(out receiveStream) && receiveStream != null)
				{
					receiveStream = DECRYPT(receiveStream);
					// Invalid XML characters are turned into spaces before parsing, because the
					// reader below has CheckCharacters on and would otherwise throw on them.
					IOSUtils.ReplaceInvalidateXmlCharToSpace(receiveStream);
					using (MemoryStream readStream = new MemoryStream(receiveStream))
					{
						XmlReaderSettings xrSet = new XmlReaderSettings();
						xrSet.DtdProcessing = DtdProcessing.Ignore;
						// With DTDs ignored and no resolver, the reply is parsed without loading
						// any external resources.
						xrSet.XmlResolver = null;
						xrSet.CheckCharacters = true;
						XmlReader xr = XmlReader.Create(readStream, xrSet);
						item.Receive(this, xr);
						return true;
					}
				}

				item.Receive(this, null);
				return false;
			}
		}

		#region ISendItem Member
		void Worker_TaskExecuting(object sender, CommadExecuteArgs e)
		{
			SendCommand cmd = e.Commmad as SendCommand;
			if (cmd != null && cmd.Session == this)
			{
				// A Sending handler can veto a queued item of this session just before it runs by
				// setting Cancel, which is passed back to the worker; the item is told with a null
				// reader.
				SendItemCancelEventArgs ee = new SendItemCancelEventArgs(cmd.CmdItem, false);
				onSending(ee);
				if (ee.Cancel)
				{
					e.Cancel = true;
					cmd.CmdItem.Receive(this, null);
				}
			}
		}
		#endregion

		#region Sender Receiver
		abstract public bool Send(byte[] buffer);
		abstract public bool Receive(out byte[] buffer);
		abstract protected byte[] ENCRYPT(byte[] buffer);
		abstract protected byte[] DECRYPT(byte[] buffer);
		#endregion

		#region IDisposable Members

		~SessionBase()
		{
			Dispose(false);
		}

		/// <summary>
		/// Only the flag is set here, so subclasses that hold a transport must override this to
		/// release it.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!isDisposed)
				{
					isDisposed = true;
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		#endregion

	}
}

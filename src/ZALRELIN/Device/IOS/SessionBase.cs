/*
 * Sends ISendItem requests to a device as UTF-8 XML and passes the XML reply back to the item.
 * With a Synchronizer, Send queues an ExecuteCommand and returns at once; the worker later runs
 * DoSend, and its TaskExecuting hook first raises Sending so subscribers can cancel. Without one,
 * DoSend runs on the caller's thread. Subclasses supply the byte transport, connection state and
 * byte transforms applied before sending and after receiving.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Xml;

namespace ZALRELIN.Device.IOS
{
	public abstract class SessionBase : ISession, IDisposable
	{
		private Synchronizer sync;
		protected bool disposed;
		private SendItemCancelHandler sending;
		public SessionBase(Synchronizer worker)
		{
			this.sync = worker;
			if (worker != null)
			{
				//开启序列化线程
				if (!worker.IsActive)
				{
					worker.Start();
				}
				// The hook fires for every queued command, so worker_TaskExecuting filters for
				// this session's own commands.
				worker.TaskExecuting += worker_TaskExecuting;
			}
		}
		public Synchronizer Woker
		{
			get { return sync; }
		}

		#region ISession Members

		public abstract bool Connected
		{
			get;
		}

		public event SendItemCancelHandler Sending
		{
			add 
			{
				// Lock-free subscribe: CompareExchange swaps in the combined delegate only if no
				// other thread changed sending since it was read, and otherwise retries with the
				// new value.
				SendItemCancelHandler checkHandler = sending;
				SendItemCancelHandler nextHandler;

				do
				{
					nextHandler = checkHandler;
					checkHandler = System.Threading.Interlocked.CompareExchange<SendItemCancelHandler>(ref sending, (SendItemCancelHandler)Delegate.Combine(nextHandler, value), checkHandler);
				}
				while (checkHandler != nextHandler);	 
			}
			remove
			{
				SendItemCancelHandler checkHandler = sending;
				SendItemCancelHandler nextHandler;

				do
				{
					nextHandler = checkHandler;
					checkHandler = System.Threading.Interlocked.CompareExchange<SendItemCancelHandler>(ref sending, (SendItemCancelHandler)Delegate.Remove(nextHandler, value), checkHandler);
				}
				while (checkHandler != nextHandler);	
			}
		}

		public bool Send(ISendItem item)
		{
			if (this.sync == null)
			{
				return DoSend(item);
			}
			else
			{
				if (!sync.IsActive)
				{
					throw new InvalidOperationException("Synchronizer must be Active");
				}
				ExecuteCommand instance = new ExecuteCommand(this, item);
				sync.BeginInvoke(instance);
				// True here means queued, not delivered; the later DoSend result is not reported
				// to the caller.
				return true;
			}
		}

		public void RemoveItem(ISendItem sendTask)
		{
			if (this.sync != null)
			{
				// Works because ExecuteCommand equality compares only send items, so a new wrapper
				// matches the queued one.
				sync.RemoveInvoke(new ExecuteCommand(this, sendTask));
			}
		}

		protected virtual void OnSending(SendItemCancelEventArgs e)
		{
			// The local copy keeps a concurrent unsubscribe from nulling the field between the
			// check and the call.
			SendItemCancelHandler sending = this.sending;
			if (sending != null)
			{
				sending(this, e);
			}
		}

		#endregion

		private bool DoSend(ISendItem item)
		{
			// BeginSend may set ca.Cancel to stop the exchange before anything is written.
			item.Session = this;
			CancelEventArgs ca = new CancelEventArgs(false);
			item.BeginSend(this, ca);
			if (!ca.Cancel)
			{
				if (this.Connected)
				{
					using (MemoryStream stream = new MemoryStream())
					{
						XmlWriterSettings settings = new XmlWriterSettings();
						// UTF8Encoding(false) leaves out the byte-order mark.
						settings.Encoding = new UTF8Encoding(false);
						settings.Indent = true;
						settings.CheckCharacters = false;
						XmlWriter writer = XmlWriter.Create(stream, settings);
						item.Send(this, writer);
						writer.Flush();

						// ToArray copies only the written XML, without the unused buffer tail.
						byte[] dt = this.OnSendDataCompleted(stream.ToArray());
						bool sent = Send(dt);

						// Amounts to sent || NeedBackConfirm: a failed send still waits for a
						// reply when the subclass needs confirmation.
						if (sent || (!sent && NeedBackConfirm))
						{
							byte[] tmpBuffer = null;
							if (Receive(out tmpBuffer))
							{
								if (tmpBuffer != null)
								{
									tmpBuffer = OnReceiveDataCompleted(tmpBuffer);
									// Bad XML characters are replaced in place with spaces, so the
									// CheckCharacters reader below does not reject the reply.
									IOSUtils.ReplaceInvalidateXmlCharToSpace(tmpBuffer);
									using (MemoryStream tmpStream = new MemoryStream(tmpBuffer))
									{
										XmlReaderSettings readerSettings = new XmlReaderSettings();
										readerSettings.ProhibitDtd = false;
										// DTDs are parsed, but with no resolver no external
										// resources are fetched.
										readerSettings.XmlResolver = null;
										readerSettings.CheckCharacters = true;
										XmlReader reader = XmlReader.Create(tmpStream, readerSettings);
										item.Receive(this, reader);
										return true;
									}
								}
							}

						}
						// A failed receive or null reply still completes the item, with a null
						// reader.
						item.Receive(this, null);
						return false;
					}
				}
			}
			// Cancelled or disconnected sends are told with a null reader and return false.
			item.Receive(this, null);
			return false;
		}

		private void worker_TaskExecuting(object sender, CommadExecuteArgs e)
		{
			ExecuteCommand cmd = e.Commmad as ExecuteCommand;
			if (cmd != null && cmd.Session == this)
			{
				SendItemCancelEventArgs args = new SendItemCancelEventArgs(cmd.SendItem, false);
				OnSending(args);

				if (args.Cancel)
				{
					// Reports the cancellation to the Synchronizer; the item is completed here
					// with a null reader, as DoSend does for its own cancellations.
					e.Cancel = true;
					cmd.SendItem.Receive(this, null);
				}
			}


		}
		public abstract void Start();
		public abstract void Stop();
		protected abstract byte[] OnSendDataCompleted(byte[] data);
		protected abstract byte[] OnReceiveDataCompleted(byte[] data);
		public abstract bool Send(byte[] buffer);
		public abstract bool Receive(out byte[] buffer);
		#region IDispose
		~SessionBase()
		{
			this.Dispose(false);
		}
		protected abstract bool NeedBackConfirm { get; }

		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if (!this.disposed)
					{
						this.disposed = true;
					}
				}
			}
		}
		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
		}
		#endregion

		#endregion

		private class ExecuteCommand : ICommand
		{
			private SessionBase session;
			private ISendItem sendItem;
			public ExecuteCommand(SessionBase session, ISendItem sendItem)
			{
				this.session = session;
				this.sendItem = sendItem;
			}
			public ISendItem SendItem
			{
				get { return sendItem; }
			}
			public SessionBase Session
			{
				get { return session; }
			}
			public void Execute()
			{
				session.DoSend(sendItem);
			}
			/// <summary>
			/// Only send items are compared, so commands from different sessions with the same item
			/// are equal.
			/// </summary>
			public override bool Equals(object obj)
			{
				ExecuteCommand cmd = (ExecuteCommand)obj;
				if (cmd != null)
				{
					return cmd.sendItem.Equals(sendItem);
				}
				return false;
			}
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}
	}
}

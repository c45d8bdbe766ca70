/*
 * Represents one request and reply exchanged with a session as XML, and reports its stages through
 * progress, Sending, Responsed and Complete events. Start stores the session and passes the task
 * to SessionBase.Send. BeginSend reports 25 percent and raises Sending. Send reports 50 and 60
 * percent, with XmlWrite filling the outgoing document. Receive reports 70 percent, parses the
 * reply into XmlRead, raises Responsed and ends in FireComplete. FireComplete marks the task done,
 * reports 100 percent, raises Complete and sets the handle WaitDone waits on. A missing writer or
 * reader, or a reply that fails to parse, sets SyncResult to Failed with an error text.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using ZALRELIN;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
	public class SendTask : ISendTask , ISendItem , IAsyncTask 
	{
		#region Fields
		/// <summary>
		/// Set by Start or the Session property; Cancel uses it to withdraw the task, and the
		/// parameterless Start uses it to send again.
		/// </summary>
		SessionBase m_Session;
		object m_UserState;
		/// <summary>
		/// Completion flag; FireComplete writes it under m_SyncRoot, and Cancel reads it to skip
		/// withdrawing a finished task.
		/// </summary>
		bool  m_CompletedSynchronously;
		
		protected ManualResetEvent m_syncEvent;

		// Event delagates for operation.
        ProgressChangedEventHandler m_ProgressChangedHandler;
		
        EventHandler m_CompleteHandler;

        CancelEventHandler m_SendingHandler;

        EventHandler m_ResponsedHandler;

        private string m_ErrorText = string.Empty;
		
        /// <summary>
        /// Starts as Successed, so an exchange that takes no error path reports success unless a
        /// subclass changes it.
        /// </summary>
        private SyncResult m_SyncResult = SyncResult.Successed;

		private object m_SyncRoot = new object();

		#endregion

		public SendTask( object asyncState) 
		{
			m_UserState = asyncState;
		}
		
		#region IAsyncTask ³ÉÔ±

		public WaitHandle AsyncWaitHandle
		{
			get 
			{
				// The handle is created and the completion flag checked under the lock
				// FireComplete uses to set the flag and read the handle. A handle created around
				// completion is therefore set either here or by FireComplete.
				lock(this.m_SyncRoot)
				{
					if( this.m_syncEvent == null)
					{
						m_syncEvent = new ManualResetEvent(false);

						if( m_CompletedSynchronously)
						{
							m_syncEvent.Set();
						}
					}

					return m_syncEvent;
				}
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				lock(this.m_SyncRoot)
				{
					return this.m_CompletedSynchronously;
				}
			}
		}

		public bool IsCompleted
		{
			get 
			{
				lock(this.m_SyncRoot)
				{
					return this.m_CompletedSynchronously;
				}
			}
		}

		public object AsyncState
		{
			get 
			{ 
				return this.m_UserState;
			}
		}

		public object SyncRoot
		{
			get 
			{
				return m_SyncRoot;
			}
		}
		
		public SyncResult SyncResult
		{
			get 
			{ 
				return m_SyncResult;
			}

			// Protected setters let subclasses report their own result and error text, for example
			// from XmlRead.
			protected set
			{
                m_SyncResult = value;
			}
		}

		public string ErrorText
		{
			get 
			{ 
				return m_ErrorText;
			}

            protected set
            {
                m_ErrorText = value;
            }
		}
		#endregion

		public SessionBase Session 
		{
			get 
			{
				return this.m_Session;		
			}

			set
			{
				this.m_Session = value ;
			}
		}

		#region Event 

        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                // Lock-free subscribe: the compare-exchange is retried until no other thread
                // replaced the delegate between the read and the swap.
                ProgressChangedEventHandler Handler = this.m_ProgressChangedHandler;

                ProgressChangedEventHandler Prev = null;

                do 
                {
                    Prev = Handler;

                    Handler = System.Threading.Interlocked.CompareExchange<ProgressChangedEventHandler>(ref this.m_ProgressChangedHandler , 
                        (ProgressChangedEventHandler)Delegate.Combine(Prev, value), Prev);
                }
                while( Handler != Prev );
            }

            remove
            {
                ProgressChangedEventHandler Handler = this.m_ProgressChangedHandler;

                ProgressChangedEventHandler Prev = null;

                do 
                {
                    Prev = Handler;

                    Handler = System.Threading.Interlocked.CompareExchange<ProgressChangedEventHandler>(ref this.m_ProgressChangedHandler , 
                        (ProgressChangedEventHandler)Delegate.Remove(Prev, value), Prev);
                }
                while( Handler != Prev );
            }
        }

        public event EventHandler Complete
        {
            add
            {
                EventHandler Handler = this.m_CompleteHandler;

                EventHandler Prev = null;

                do 
                {
                    Prev = Handler;

                    Handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_CompleteHandler , 
                        (EventHandler)Delegate.Combine(Prev, value), Prev);
                }
                while( Handler != Prev );
            }

            remove
            {
                EventHandler Handler = this.m_CompleteHandler;

                EventHandler Prev = null;

                do 
                {
                    Prev = Handler;

                    Handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_CompleteHandler , 
                        (EventHandler)Delegate.Remove(Prev, value), Prev);
                }
                while( Handler != Prev );
            }
        }

        public event CancelEventHandler Sending
        {
            add
            {
                CancelEventHandler Handler = this.m_SendingHandler;

                CancelEventHandler Prev = null;

                do 
                {
                    Prev = Handler;

                    Handler = System.Threading.Interlocked.CompareExchange<CancelEventHandler>(ref this.m_SendingHandler , 
                        (CancelEventHandler)Delegate.Combine(Prev, value), Prev);
                }
                while( Handler != Prev );
            }

            remove
            {
                CancelEventHandler Handler = this.m_SendingHandler;

                CancelEventHandler Prev = null;

                do 
                {
                    Prev = Handler;

                    Handler = System.Threading.Interlocked.CompareExchange<CancelEventHandler>(ref this.m_SendingHandler , 
                        (CancelEventHandler)Delegate.Remove(Prev, value), Prev);
                }
                while( Handler != Prev );
            }
        }

        public event EventHandler Responsed
        {
            add
            {
                EventHandler Handler = this.m_ResponsedHandler;

                EventHandler Prev = null;

                do 
                {
                    Prev = Handler;

                    Handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_ResponsedHandler , 
                        (EventHandler)Delegate.Combine(Prev, value), Prev);
                }
                while( Handler != Prev );
            }

            remove
            {
                EventHandler Handler = this.m_ResponsedHandler;

                EventHandler Prev = null;

                do 
                {
                    Prev = Handler;

                    Handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_ResponsedHandler , 
                        (EventHandler)Delegate.Remove(Prev, value), Prev);
                }
                while( Handler != Prev );
            }
        }

		#endregion
		public void Start( SessionBase session)
		{
			// The session is stored before the task is handed over, so Cancel can already withdraw
			// it while Send runs.
			this.m_Session = session;
			session.Send(this);
		}

		/// <summary>
		/// Sends the task again on the session it was last sent on (the session sets Session when
		/// it takes the task); a task that was never sent has none to start on.
		/// </summary>
		public void Start()
		{
			SessionBase session = this.m_Session;
			if( session == null)
			{
				throw new InvalidOperationException("The task has not been sent on a session yet; use Start(SessionBase).");
			}
			Start( session);
		}
		public void Send( SessionBase session, XmlWriter writer)
		{
			// 50 is reported before writing and 60 afterwards, whether or not anything was
			// written.
			OnProgressChanged( 50);

			// Without a writer the task is marked Failed here but not completed; completion is
			// raised only through FireComplete.
			if( writer == null)
			{
				OnProgressChanged( 70);
                this.m_ErrorText = "Send  Error";
				this.m_SyncResult = SyncResult.Failed;
				Loger.WriteLine( this.m_ErrorText, LogerLevel.Debug);
			}
			else
			{
				XmlDocument xmlcmd = new XmlDocument();

				// Subclasses fill the empty document in XmlWrite; the base version leaves it
				// empty.
				XmlWrite( xmlcmd);

                // Tested first, so the document's InnerXml string is built only when debug logging
                // is on.
                if((Loger.LogerLevel & LogerLevel.Debug) == LogerLevel.Debug  )
                {
				    Loger.WriteLine( string.Format("Socket Send Command {0}", xmlcmd.InnerXml) , LogerLevel.Debug);
                }

				xmlcmd.WriteTo( writer);				
			}

			OnProgressChanged( 60);
		}

        public void Receive(SessionBase session, XmlReader reader)
		{
            if (reader == null)
            {
                OnProgressChanged( 70);
                this.m_ErrorText = "Send Or Receive Error";
                this.m_SyncResult = SyncResult.Failed;
                Loger.WriteLine(this.m_ErrorText, LogerLevel.Debug);
            }
            else
            {
                XmlDocument xmlcmd = new XmlDocument();

                // A null resolver stops the load from fetching external resources, such as a DTD
                // the reply refers to.
                xmlcmd.XmlResolver = null;

                try
                {
                    xmlcmd.Load(reader);
                }
                catch (XmlException)
                {
                    OnProgressChanged( 70);
                    this.m_ErrorText = "Send Or Receive Error";
                    this.m_SyncResult = SyncResult.Failed;
                    Loger.WriteLine(this.m_ErrorText, LogerLevel.Debug);
                    FireComplete();
                    return;
                }

                if ((Loger.LogerLevel & LogerLevel.Debug) == LogerLevel.Debug)
                {
                    Loger.WriteLine(string.Format("Socket Send Command {0}", xmlcmd.InnerXml), LogerLevel.Debug);
                }

                OnProgressChanged( 70);

                XmlRead( xmlcmd);

                // Responsed fires only after XmlRead has processed a parsed reply.
                OnResponsed(System.EventArgs.Empty);
            }

            // Reached both with a null reader and after a parsed reply, so each path of Receive
            // except the parse error completes here.
            FireComplete();			
		}

		public void FireComplete()
		{
			ManualResetEvent syncEvent;
			// The flag is set and the handle read together under the lock; events and Set then run
			// outside it, so subscribers can call back into the task.
			lock(this.m_SyncRoot)
			{
				this.m_CompletedSynchronously = true;
				syncEvent = m_syncEvent;
			}
		    OnProgressChanged( 100);
			OnComplete( System.EventArgs.Empty);
			if( syncEvent != null)
			{
				syncEvent.Set();
			}			
		}
		
		/// <summary>
		/// Sending subscribers may set Cancel on args; this method does not act on it, leaving that
		/// to the caller that passed args.
		/// </summary>
		public void BeginSend(SessionBase session, CancelEventArgs args)
		{
			OnProgressChanged( 25);
			OnSending(args);
		}

        #region Virtual Method

        protected virtual void OnSending(CancelEventArgs e)
        {
            CancelEventHandler Send = this.m_SendingHandler;
            if (Send != null)
            {
                Send(this, e);
            }
        }

        /// <summary>
        /// The base version writes nothing; subclasses build the request document here.
        /// </summary>
        protected virtual void XmlWrite(XmlDocument xmlcmd)
        {
        }

        protected virtual void XmlRead(XmlDocument xmlcmd)
        {
        }
        #endregion

        #region Inner OnEvent

        internal void OnProgressChanged(int progressPercentage)
		{
			// Each progress event carries the constructor's asyncState as its user state.
			ProgressChangedEventHandler ProgressChanged = this.m_ProgressChangedHandler;
			
			if( ProgressChanged != null)
			{
				ProgressChanged(this, new ProgressChangedEventArgs( progressPercentage, this.m_UserState));
			}
		}
		#endregion
		public void Cancel()
		{
			// The completion check and RemoveItem run under m_SyncRoot, so FireComplete cannot
			// mark the task done between them; an unstarted task has no session and is skipped.
			lock(this.m_SyncRoot)
			{
				if( m_Session != null)
				{
					if( false == m_CompletedSynchronously)
					m_Session.RemoveItem(this);
				}
			}
		}

		public bool WaitDone()
		{
			return WaitDone(-1);
		}

		/// <summary>
		/// A timeout of -1 waits forever. A wait that times out returns false, otherwise the result
		/// reflects SyncResult.
		/// </summary>
		public bool WaitDone( int millisecondsTimeout)
		{
			// Once completed, no wait is done and no handle is created; the result comes straight
			// from SyncResult.
			if( this.m_CompletedSynchronously == false)
			{
				if( !this.AsyncWaitHandle.WaitOne( millisecondsTimeout, false))
					return false;
			}

			return this.SyncResult == SyncResult.Successed;
		}

		#region OnEvent
		protected virtual void OnComplete( EventArgs e)
		{
			// Copied to a local first, so a concurrent unsubscribe cannot leave a null delegate
			// between the check and the call.
			EventHandler Complete = this.m_CompleteHandler;
			if( Complete != null)
			{
				Complete(this, e);
			}
		}
		
		protected virtual void OnResponsed( EventArgs e)
		{
            EventHandler Response = this.m_ResponsedHandler;
            if (Response != null)
            {
                Response(this, e);
            }
		}
		#endregion
	}
}

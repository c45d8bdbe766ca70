/*
 * Groups several send tasks, starts them in list order on one session, and merges their events
 * into one group progress, sending and completion signal. Start(SessionBase) copies the send list
 * into m_Source, subscribes to each task's Sending, ProgressChanged and Complete events, and
 * starts the task. It stops early when a task ends with SyncResult.Cancel. Each completing task
 * removes itself from m_Source, so the send list size minus m_Source's size is the number
 * finished. That count drives both the group percentage and the moment the group completes.
 * OnSendComplete reports completion once: it raises Complete, calls both constructor callbacks,
 * then sets the wait handle that WaitDone blocks on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using ZALRELIN;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
	public class MultiSendTask : ISendTask  , IAsyncTask
	{
		#region Fields
		/// <summary>
		/// Task most recently handed to Start; Cancel forwards to it, and OnProgressChanged uses
		/// its AsyncState as the event's user state.
		/// </summary>
		ISendTask m_CurrentSendTask = null;

		/// <summary>
		/// Set by OnSendComplete and never cleared here; it stops completion from being reported
		/// twice and is the value IsCompleted returns.
		/// </summary>
		bool m_CompletedSynchronously = false ;
		
		object m_SyncRoot;
		
		protected object m_UserState;
		
		/// <summary>
		/// Created on the first read of AsyncWaitHandle; OnSendComplete sets it only if it already
		/// exists.
		/// </summary>
		private ManualResetEvent m_syncEvent;

		protected string m_ErrorText;

		protected SyncResult m_SyncResult;

		protected string m_Name = null;

		/// <summary>
		/// Both callbacks receive the same SyncCompletedEventArgs, this one first and
		/// m_CompletedHandler2 after it.
		/// </summary>
		SyncCompletedHandler m_CompletedHandler;
		
		SyncCompletedHandler m_CompletedHandler2;

		/// <summary>
		/// Reset by each Start, so only the first Sending event of a run reaches this group's
		/// Sending subscribers.
		/// </summary>
		private bool done;

		// Event delagates for operation.
        ProgressChangedEventHandler m_ProgressChangedHandler;

        EventHandler m_CompleteHandler;

        CancelEventHandler m_SendingHandler;

		#endregion
		public MultiSendTask( ) : this(null,  null, null)
		{
		}
		
		public MultiSendTask( SyncCompletedHandler completed, object userState) : this( completed, null, userState)
		{
		}

		/// <summary>
		/// Every non-null task added, in order; Start walks it, and its count is the divisor of the
		/// group percentage.
		/// </summary>
		private List<ISendTask> m_SendList = new List<ISendTask>();

		/// <summary>
		/// Tasks of the current run that have not completed yet; it is emptied when a task is
		/// cancelled, and Cancel walks what remains.
		/// </summary>
		private List<ISendTask> m_Source = new List<ISendTask>();
		
		private NSArray m_AdditionalInfo = new NSArray();
		
		private NSDictionary m_UserInfo = new NSDictionary();

		private object m_CurrentTaskLock = new object();

		/// <summary>
		/// Session of the last Start(SessionBase), on which Start() runs the group again.
		/// </summary>
		private SessionBase m_Session;
		
		public MultiSendTask( SyncCompletedHandler completed, SyncCompletedHandler completed2, object userState)
		{
			m_SyncRoot = new object();
			
			this.m_CompletedHandler = completed;
			
			this.m_CompletedHandler2 = completed2;

			this.m_UserState = userState;	
			
			this.m_AdditionalInfo.Add( this.m_UserInfo);
		}
		
		#region IAsyncTask ≥…‘±

		public object AsyncState
		{
			get 
			{ 
				return this.m_UserState;
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get 
			{
				// This implementation uses a lazily-allocated
				// event handle for thread notifications.
				if (this.m_syncEvent == null)
				{
					lock(m_SyncRoot)
					{
						// The second null check under the lock stops two threads that both saw
						// null from each creating a handle.
						if (this.m_syncEvent == null)
						{
							m_syncEvent = new ManualResetEvent(false);

							// OnSendComplete skips a handle that does not exist yet, so a handle
							// created after completion must be set here.
							if( m_CompletedSynchronously)
							{
								m_syncEvent.Set();
							}
						}                    
					}
				}
				return m_syncEvent;

			}
		}

		public bool CompletedSynchronously
		{
			get { return false; }
		}

		public bool IsCompleted
		{
			get { return this.m_CompletedSynchronously; }
		}
		
		public SyncResult SyncResult
		{
			get 
			{ 
				return this.m_SyncResult;
			}
		}

		public string ErrorText
		{
			get 
			{ 
				return this.m_ErrorText;
			}
		}

		public string Name
		{
			get 
			{ 
				return this.m_Name ;
			}

			set 
			{
				this.m_Name =  value;
			}
		}

		public int Count
		{
			get 
			{	
				lock(this.m_SendList)
					return m_SendList.Count;
			}
		}
		#endregion

		#region Event 

        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                // Lock-free subscribe: the compare-exchange is retried until no other thread
                // replaced the delegate between the read and the swap; the other accessors below
                // work the same way with Remove or Combine.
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
		#endregion

		#region Method
		public void Add( ISendTask task)
		{
			// Null tasks are ignored, so they never count toward the percentage or the completion
			// check.
			if( task != null)
			{
				m_SendList.Add( task);
			}
		}
		#endregion
		public void Start( SessionBase session)
		{
			// Keeping the session lets the parameterless Start run the group again, and clearing
			// done lets that run forward a Sending event again.
			this.m_Session = session;
			this.done = false;

			// With no tasks nothing is started, and Start itself reports no completion.
			if( m_SendList.Count>0)
			{
				// m_Source is refilled before any task starts, because a task that completes
				// inside its own Start already removes itself from it.
				lock(this.m_Source)
				{
					this.m_Source.Clear();
					foreach( ISendTask task in m_SendList)
					{
						this.m_Source.Add( task);
					}
				}

				foreach( ISendTask task in m_SendList)
				{
					if( this.m_CurrentSendTask != null)
					{
						// A previous task that finished with Cancel stops the loop before the next
						// task starts and empties m_Source, leaving nothing pending.
						if( this.m_CurrentSendTask.SyncResult == SyncResult.Cancel)
						{
							lock(this.m_Source)
							{
								m_Source.Clear();
							}
							break;
						}
					}

					lock (m_CurrentTaskLock)
					{
						this.m_CurrentSendTask = task;
					}

					OnSendNewTask( task);

					// Handlers are attached before Start, so events a task raises during its own
					// Start are still seen.
					task.Sending += new CancelEventHandler( sendTask_Sending);
					task.ProgressChanged += new ProgressChangedEventHandler( sendTask_ProgressChanged);
					task.Complete += new EventHandler( sendTask_Complete);

					task.Start( session);

					// Checked right after Start, for a task that was already cancelled by the time
					// Start returned.
					if( task.SyncResult == SyncResult.Cancel)
					{
						lock(this.m_Source)
						{
							m_Source.Clear();
						}
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Runs the group again on the session of its last Start(SessionBase); a group never
		/// started has none to run on.
		/// </summary>
		public void Start()
		{
			SessionBase session = this.m_Session;
			if( session == null)
			{
				throw new InvalidOperationException("The group has not been started on a session yet; use Start(SessionBase).");
			}
			Start( session);
		}

		#region Event

		void sendTask_Sending( object sender, CancelEventArgs e)
		{
			if( !done)
			{
				done = true;
				OnSending( e);

				// Cancelling the first Sending event marks the whole group Cancel and reports
				// completion at once.
				if( e.Cancel)
				{
					this.m_SyncResult = SyncResult.Cancel;

					OnSendComplete();
				}
			}
		}

		public void Cancel()
		{
			if( m_CurrentSendTask != null)
			{
				m_CurrentSendTask.Cancel();
			}

			// After a cancellation m_Source is empty, so only the current task receives Cancel.
			foreach( ISendTask task in m_Source)
			{
				task.Cancel();
			}
		}

		public bool WaitDone()
		{
			return WaitDone(-1);
		}

		public bool WaitDone( int millisecondsTimeout)
		{
			if( !m_CompletedSynchronously)
			{
				// A timeout of -1 waits without limit; a timed-out wait returns false.
				if( !this.AsyncWaitHandle.WaitOne( millisecondsTimeout,false))
					return false;
			}

			return this.SyncResult == SyncResult.Successed;
		}

		void OnProgressChanged(int progressPercentage)
		{
			ProgressChangedEventHandler ProgressChanged = this.m_ProgressChangedHandler;

			if( ProgressChanged != null)
			{
				// The group percentage is sent with the current task's AsyncState, not the group's
				// own user state.
				ProgressChanged(this,
					new ProgressChangedEventArgs( progressPercentage, m_CurrentSendTask.AsyncState));
			}
		}

		protected virtual void OnSendNewTask( ISendTask task)
		{
		}

		void sendTask_ProgressChanged(object sender,	ProgressChangedEventArgs e)
		{
			// Finished tasks count as 100 each, plus the current task's percentage, over all
			// tasks: with 4 tasks, 3 pending and the current one at 50, that is ((4-3)*100+50)/4 =
			// 150/4 = 37 after integer division.
			OnProgressChanged((( this.m_SendList.Count - this.m_Source.Count)*100 + e.ProgressPercentage)/ m_SendList.Count);
		}
		
		void sendTask_Complete(object sender, System.EventArgs e)
		{
			ISendTask task = sender as ISendTask;

			if( this.m_Source.Contains(task))
			{
				this.m_Source.Remove(task);
			}

			// Whole-task progress only: with 4 tasks and 2 still pending, (2*100)/4 = 50.
			OnProgressChanged((( this.m_SendList.Count - this.m_Source.Count) *100) / m_SendList.Count);

			// The group result keeps an earlier failure; a later successful task does not replace it.
			if( task.SyncResult != SyncResult.Successed || this.m_SyncResult == SyncResult.Successed || ( this.m_SendList.Count - this.m_Source.Count) <= 1)
			{
				// The task's result is copied when it failed or was cancelled, when the group
				// still shows success, or when it is the first task to finish.
				m_ErrorText = task.ErrorText;

				this.m_SyncResult = task.SyncResult;
			}

			// A cancelled task completes the group at once; otherwise completion waits until every
			// task has left m_Source.
			if( task.SyncResult == SyncResult.Cancel)
			{
				this.m_SyncResult = SyncResult.Cancel;
				
				this.m_ErrorText = task.ErrorText;

				OnSendComplete();
			}
			else
			{
				if( this.m_Source.Count == 0)
				{
					OnSendComplete();
				}
			}
		}
		#endregion

		void OnSendComplete()
		{
			// Later calls do nothing, so the cancel paths in sendTask_Sending and
			// sendTask_Complete cannot report completion twice.
			if( !m_CompletedSynchronously)
			{
				m_CompletedSynchronously = true;

				OnComplete();

				// Built after OnComplete, so it carries whatever result and error text are set by
				// then; the third argument is always 0.
				SyncCompletedEventArgs e = new SyncCompletedEventArgs(this.m_UserState, this.m_SyncResult, 0, this.m_ErrorText);
				
				SyncCompletedHandler Completed = this.m_CompletedHandler;

				if( Completed != null)
				{
					Completed(this, e);
				}
				
				Completed = this.m_CompletedHandler2;

				if( Completed != null)
				{
					Completed(this, e);
				}
				
				if( m_syncEvent != null)
				{
					m_syncEvent.Set();
				}
			}
		}

		protected virtual void OnComplete()
		{
			// Complete subscribers run while m_SyncRoot is held, the same lock AsyncWaitHandle
			// takes to create the handle.
			lock (m_SyncRoot)
			{
				EventHandler OnComplete = this.m_CompleteHandler;

				if( OnComplete != null)
				{
					OnComplete( this, EventArgs.Empty);
				}
			}
		}

        protected virtual void OnSending(CancelEventArgs e)
        {
            CancelEventHandler Send = this.m_SendingHandler;
            if (Send != null)
            {
                Send(this, e);
            }
        }
	}
    /// <summary>
    /// Cancelable event data that also carries the send item it concerns; the cancel flag starts at
    /// the value passed in.
    /// </summary>
    public class SendItemCancelEventArgs : CancelEventArgs
    {
        private ISendItem m_Item;
        public SendItemCancelEventArgs(ISendItem item, bool cancel) : base(cancel)
        {
            this.m_Item = item;
        }

        public ISendItem SendItem
        {
            get
            {
                return m_Item;
            }
        }
    }
}

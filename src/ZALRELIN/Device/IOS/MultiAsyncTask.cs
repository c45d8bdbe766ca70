using System;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
	/// <summary>
	/// Runs the added tasks in order as one task. A task starts only after the previous one reports
	/// SyncResult.OK, and the result, error text and progress are merged into this object. Run as
	/// an AsyncTask, the ordered run is its work.
	/// </summary>
	public class MultiAsyncTask : AsyncTask, IMultiAsyncTask
	{
		public MultiAsyncTask(SyncCompletedHandler completed, object userState)
			: this(null, completed, null, userState)
		{
		}

		public MultiAsyncTask(Synchronizer session, SyncCompletedHandler completed, object userState) 
			:this(session, completed, null, userState)
		{
		}

		public MultiAsyncTask(Synchronizer session, SyncCompletedHandler completed, SyncCompletedHandler completed2, object userState)
			: base((SyncCompletedHandler)null, userState)
		{
			m_session = session;
			m_context = new object();

			m_tasks = new  List<ICmdAsyncTask>();
			m_Completed = completed;
			m_Completed2 = completed2;
			
			m_AsyncState = userState;

		}

		public void Add(IAsyncTask task)
		{
			if (task != null) m_tasks.Add((ICmdAsyncTask)task);
		}

		/// <summary>
		/// The tasks run in order.
		/// </summary>
		public IList<ICmdAsyncTask> Tasks
		{
			get { return m_tasks; }
		}

		IEnumerable<IAsyncTask> IMultiAsyncTask.Tasks
		{
			get { return m_tasks; }
		}

		/// <summary>
		/// The ordered run, waited for; its error is handed to the task.
		/// </summary>
		protected override bool OnWork(object workUserState)
		{
			Execute();
			AsyncWaitHandle.WaitOne();
			base.ErrorText = m_sErrorText;
			base.ErrorCode = m_syncError;
			return m_syncResult == SyncResult.OK;
		}

		/// <summary>
		/// A task that completes without its run (cancelled before it started) still calls its
		/// handlers and releases its waiters.
		/// </summary>
		protected override void OnCompleted(SyncCompletedEventArgs e)
		{
			if (!m_Completed_flag)
			{
				m_syncResult = e.Result;
				OnCompleted(this, e);
			}
			base.OnCompleted(e);
		}
	
		/// <summary>
		/// If the inner task already reports OK when it has executed, the next task starts here
		/// without waiting for its Complete event. A user abort ends the whole run as Cancelled.
		/// </summary>
		private void InnerTask_Executed(object sender, EventArgs e)
		{
			ICmdAsyncTask innerTask = currentTask;
			int nextIndex = m_currentIndex + 1;
			
			m_syncResult = innerTask.SyncResult;
			
			if (m_UserAbort)
			{
				m_syncResult = SyncResult.Cancelled;
				OnCompleted(this, new SyncCompletedEventArgs(m_AsyncState, m_syncResult, m_syncError, m_sErrorText));
				return;
			}

			if (m_syncResult == SyncResult.OK && nextIndex < m_tasks.Count)
			{
				StartTask(nextIndex);
				return;
			}
		}


		private void InnerTask_Complete(object sender, EventArgs e)
		{

			// The sender, not currentTask: a task started elsewhere may report after Executed has
			// already moved on to the next task.
			ICmdAsyncTask innerTask = (ICmdAsyncTask)sender;
			int nextIndex = m_tasks.IndexOf(innerTask) + 1;

			// Progress is the share of tasks finished. For example, finishing the second of four
			// tasks gives 2 * 100 / 4 = 50.
			this.OnProgress(nextIndex * 100 / m_tasks.Count);

			m_sErrorText = innerTask.ErrorText;
			m_syncResult = innerTask.SyncResult;
			
			if (m_UserAbort)
			{
				m_syncResult = SyncResult.Cancelled;
				OnCompleted(this, new SyncCompletedEventArgs(m_AsyncState, m_syncResult, m_syncError, m_sErrorText));
				return;
			}


			// Completion is raised only on failure or after the last task. Otherwise the run
			// continues from InnerTask_Executed.
			if (m_syncResult != SyncResult.OK || nextIndex >= m_tasks.Count)
			{
				OnCompleted(sender, new SyncCompletedEventArgs(m_AsyncState, m_syncResult, m_syncError, m_sErrorText));
			}
		}

		/// <summary>
		/// Both callbacks receive this object as sender. FireComplete runs last, so waiters wake
		/// only after the callbacks have returned.
		/// </summary>
		private void OnCompleted(object sender, SyncCompletedEventArgs e)
		{
			// Once only: after a user abort both the Complete and the Executed handler end the run.
			if (Interlocked.Exchange(ref m_completing, 1) != 0) return;

			if (m_Completed != null) m_Completed(this, e);
			if (m_Completed2 != null) m_Completed2(this, e);
			
			FireComplete();
		}

		public void Start()
		{
			// Without a session the task runs on its own thread like any AsyncTask.
			if (m_session == null)
			{
				base.Start();
				return;
			}
			m_session.BeginInvoke(this);
		}

		/// <summary>
		/// A task that runs on this thread asks for the next one from inside its own Execute (its
		/// Executed event); that request is taken up by the loop here instead of nesting, so a long
		/// list does not deepen the stack.
		/// </summary>
		private void StartTask(int index)
		{
			if (m_startingThread == Thread.CurrentThread)
			{
				m_nextIndex = index;
				return;
			}
			m_startingThread = Thread.CurrentThread;
			try
			{
				for (m_nextIndex = index; m_nextIndex >= 0; )
				{
					int next = m_nextIndex;
					m_nextIndex = -1;
					StartOneTask(next);
				}
			}
			finally
			{
				m_startingThread = null;
			}
		}

		private void StartOneTask(int index)
		{
			// An index past the end finishes at once with 100 percent and the current result; an
			// empty list (index 0) finishes with OK.
			if (m_tasks.Count <= index)
			{
				if (index == 0) m_syncResult = SyncResult.OK;
				OnProgress(100);
				OnCompleted(null, new SyncCompletedEventArgs(m_AsyncState, m_syncResult, m_syncError, m_sErrorText));
				return;
				
			}

			m_currentIndex = index;
			
			ICmdAsyncTask task = m_tasks[index];
			
			// The handlers are attached before Execute so that events raised during Execute are
			// caught.
			task.Complete		+= new EventHandler(InnerTask_Complete);
			task.Executed		+= new EventHandler(InnerTask_Executed);
			
			m_currentTask = task;
			
			m_currentTask.ProgressChanged += new ProgressChangedEventHandler(InnerTask_ProgressChanged);
			
			task.Execute();
			
			if (index == 0)
			{
				this.OnProgress(0);
			}
			
		}

		/// <summary>
		/// Maps the inner percentage into that task's slice. For example, task 1 of 4 at 50 percent
		/// gives (100 + 50) / 4 = 37.
		/// </summary>
		private void InnerTask_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			this.OnProgress((m_currentIndex * 100 + e.ProgressPercentage) / m_tasks.Count);
		}


		#region ICmdAsyncTask 成员

		public void Execute()
		{
			OnExecuting(EventArgs.Empty);

			StartTask(0);
			
			// Executed is raised as soon as StartTask(0) returns, which can be before the inner
			// tasks finish.
			OnExecuted(EventArgs.Empty);
				
		}


		protected virtual void OnExecuting(EventArgs e)
		{
			EventHandler eventHandler = Executing;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}
		
		protected virtual void OnExecuted(EventArgs e)
		{
			EventHandler eventHandler = Executed;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}

		public override void Cancel()
		{
			// The flag is set first so that the inner handlers report Cancelled. Then the running
			// task and every later task are cancelled.
			m_UserAbort = true;

			if (m_currentTask != null) m_currentTask.Cancel();

			for (int index = m_currentIndex+1; index < m_tasks.Count; index++)
			{
				ICmdAsyncTask task = m_tasks[index];
				task.Cancel();
			}

			base.Cancel();
		}

		/// <returns>真表示任务成功完成，假表示失败</returns>
		public bool WaitDone()
		{
			return WaitDone(-1);
		}

		/// <returns>真表示任务成功完成，假表示失败</returns>
		public bool WaitDone(int millisecondsTimeout)
		{
			// A timeout of -1 waits without limit. After a timeout the return value reflects
			// whatever result is set so far.
			if (!m_Completed_flag)
			{
				WaitHandle handle = ((IAsyncResult)this).AsyncWaitHandle;
				bool b = handle.WaitOne(millisecondsTimeout, false);
			}

			return m_syncResult == SyncResult.OK;
		}

		#endregion

		#region ISyncProgress 成员
		public void OnProgress(int percent)
		{
			m_percent = percent;
			ReportProgress(percent, (m_currentTask == null) ? null : m_currentTask.AsyncState);
		}

		public void FireComplete()
		{
			// The flag and the handle are set under the same lock that AsyncWaitHandle uses to
			// create the handle, so a handle created at any time ends up signalled.
			lock(m_context)
			{
				m_Completed_flag = true;
				OnComplete(EventArgs.Empty);

				if (_asyncWaitHandle != null)
				{
					_asyncWaitHandle.Set();
				}
			}
		}

		protected virtual void OnComplete(EventArgs e)
		{
			EventHandler eventHandler = Complete;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		#endregion

		ICmdAsyncTask currentTask
		{
			get
			{
				// Throws ArgumentOutOfRangeException when the list is empty.
				return  m_tasks[this.m_currentIndex];
			}
		}

		#region IAsyncResult 成员

		public object AsyncState
		{
			get { return null; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				// The handle is created lazily with double-checked locking.
				if (_asyncWaitHandle == null)
				{
					lock (m_context)
					{
						if (_asyncWaitHandle == null)
						{
							_asyncWaitHandle = new ManualResetEvent(false);

							// For new AsyncResults in the completed state
							if (m_Completed_flag == true)
							{
								_asyncWaitHandle.Set(); // synchronized via lock, doesn't need MemoryBarrier
							}
						}
					}
				}

				return _asyncWaitHandle;
			}
		}

		public bool CompletedSynchronously
		{
			get { return false; }
		}

		public bool IsCompleted
		{
			get { return m_Completed_flag; }
		}

		#endregion

		#region ISyncProgress 成员

		public bool UserAbort
		{
			// Read from the current inner task, not from the flag that Cancel sets.
			get { return currentTask.UserAbort; }
		}


		public object SyncRoot
		{
			get { return this.m_context; }
		}


		public string ErrorText
		{
			get { return m_sErrorText; }
			set
			{
				m_sErrorText = value;
			}
		
		}

		public Int32 ErrorCode
		{
			get { return m_syncError; }
			set
			{
				m_syncError = value;

			}
		}


		public SyncResult SyncResult
		{
			get { return m_syncResult; }
			set
			{
				m_syncResult = value;
			}
		}

		#endregion

		#region ISyncTask 成员

		public int ProgressPercentage
		{
			get 
			{ 
                // Reports 100 once complete, whatever the last progress value was.
                if (IsCompleted)
                {
                    return 100;
                }

			    return m_percent;
			}
		}

		public bool IsSuccessCompleted
		{
			get 
			{ 
				return m_Completed_flag && m_syncResult == SyncResult.OK;
			}
		}


		public bool IsCancelled
		{
			get { return UserAbort; }
		}

		public event EventHandler Complete;

		public event EventHandler Executing;
		public event EventHandler Executed;

		#endregion

		#region Variables

		Synchronizer m_session;
		private object m_context;
		
		ManualResetEvent _asyncWaitHandle;

		private List<ICmdAsyncTask> m_tasks;

		ICmdAsyncTask				m_currentTask;

		int m_currentIndex = 0;

		Thread m_startingThread;
		int m_nextIndex;

		bool				m_Completed_flag;
		int					m_completing;
		bool				m_UserAbort;
		object				m_AsyncState;
		SyncCompletedHandler m_Completed;
		SyncCompletedHandler m_Completed2;
		string				m_sErrorText;
		Int32				m_syncError;
		SyncResult			m_syncResult;

		Int32				m_percent;

		#endregion
	}
}

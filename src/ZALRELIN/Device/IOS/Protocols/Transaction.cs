#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;

using System.Threading;

#endregion

namespace ZALRELIN.Device
{
    internal class Transaction
    {
        #region Consts & Variables

        private object syncRoot = new object();
        private int level;

        private class Task
        {
            public int level;
            public AsyncTask task;

            public Task(int level, AsyncTask task)
            {
                this.level = level;
                this.task = task;
            }
        }
        private Queue queue;

        private class CommitTask
        {
            public Queue queue;
            public AsyncTask waitCommitTask;

            public CommitTask(Queue queue, AsyncTask waitCommitTask)
            {
                this.queue = queue;
                this.waitCommitTask = waitCommitTask;
            }
        }
        private Queue commitingQueue;
        private object[] commitingTasks;
        private AsyncTask waitCommitTask;
        private Timer commitTimer;

        private AsyncTask commitTask;

        private bool isDelayCommiting;

        /// <summary>
        /// How many queued tasks one commit round (Commiting, the tasks, Commited) takes; 0 or
        /// less takes them all in one round. Set by Commit(batchCount, ...) and AddTaskBatch.
        /// </summary>
        private int batchCount = -1;

        #endregion

        #region Construction

        public Transaction()
        {
            queue = new Queue();
        }

        #endregion

        #region Properties

        public int TaskCount
        {
            get
            {
                lock (queue.SyncRoot)
                {
                    return queue.Count;
                }
            }
        }

        public bool InTransaction
        {
            get
            {
                return level > 0;
            }
        }

        public int CommitingTaskCount
        {
            get
            {
                object[] o = commitingTasks;
                return o != null ? o.Length : 0;
            }
        }

		public AsyncTask[] CommitingTasks
		{
			get
			{
				List<AsyncTask> tasks = new List<AsyncTask>();
                object[] o = commitingTasks;
				if (o != null)
				{
					foreach (Task task in o)
					{
						tasks.Add(task.task);
					}
				}

				return tasks.ToArray();
			}
		}

        #endregion

        #region Events

        public event AsyncTaskWorkCallback Commiting;

        public event AsyncTaskWorkCallback Commited;

        #endregion

        #region Implementation

        /// <summary>
        /// Each call opens one nested level and returns its depth. A matching Commit or Rollback
        /// brings it back down, and tasks only run once it reaches 0.
        /// </summary>
        public int Begin()
        {
            lock (syncRoot)
            {
                level++;
                return level;
            }
        }

        public void Rollback()
        {
            // The fields are copied to locals so a concurrent commit clearing them cannot cause a
            // null dereference between the check and Cancel.
            AsyncTask task = commitTask;
            if (task != null)
            {
                (task).Cancel();
            }
            task = waitCommitTask;
            if (task != null)
            {
                (task).Cancel();
            }
            lock (syncRoot)
            {
                // This drops tasks queued at this level or deeper before the level is left, so
                // they never reach a later commit.
                ClearTask(level);
                level--;
            }
        }

        /// <summary>
        /// Start transaction if level > 0, perform task immediately if level == 0.
        /// </summary>
        public IAsyncTask Commit(SyncCompletedHandler callback, object userState)
        {
            return CommitLevel(-1, callback, userState);
        }

        /// <summary>
        /// Like Commit(callback, userState), but the tasks are committed in rounds of at most
        /// batchCount tasks each (one Commiting/Commited pair per round); 0 or less commits them
        /// in one round. The returned task completes after the last round.
        /// </summary>
        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            lock (syncRoot)
            {
                this.batchCount = batchCount;
            }
            return CommitLevel(-1, callback, userState);
        }

        /// <summary>
        /// Commit tasks to specified level.
        /// </summary>
        /// <param name="commitLevel">-1: commit current level, 0: commit top level</param>
        private IAsyncTask CommitLevel(int commitLevel, SyncCompletedHandler callback, object userState)
        {
            lock (syncRoot)
            {
                // A value of -1 means "the current level". An explicit level first discards the
                // deeper tasks and collapses to that level, and it must be lower than the current
                // one.
                if (commitLevel < 0)
                {
                    commitLevel = level;
                }
                else
                {
                    ClearTask(commitLevel);
                    if (level > commitLevel)
                    {
                        level = commitLevel;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("commitLevel");
                    }
                }
                // Leaving the level may bring it to 0. At 0, WaitCommit starts the commit right
                // away. Above 0, it only hands back a task that completes when the outer commit
                // finishes. Outside a transaction (level 0) the level stays 0, so the queued tasks
                // are committed at once.
                if (level > 0)
                {
                    level--;
                }
                return WaitCommit(callback, userState, 0);
            }
        }

        // begin commit immediately without wait
        private IAsyncTask DoCommit(SyncCompletedHandler callback, object userState, int delay)
        {
            lock (syncRoot)
            {
                if (queue.Count > 0)
                {
                    AsyncTask commitTask;

                    // A commit task that has not started yet is reused, so several commits in a
                    // row share one run. The callback and userState of the later calls are then
                    // not attached to it.
                    if (this.commitTask == null || this.commitTask.IsStarted)
                    {
                        commitTask = new AsyncTask(CommitBatchesWorker, null, callback, userState);
                        this.commitTask = commitTask;
                    }
                    // Any pending delay timer is discarded, so each call restarts the delay
                    // instead of firing twice.
                    Timer timer = commitTimer;
                    if (timer != null)
                    {
                        timer.Dispose();
                        commitTimer = null;
                    }
                    if (delay > 0)
                    {
                        commitTimer = new Timer(StartCommit, this.commitTask, delay, -1);
                    }
                    else
                    {
                        StartCommit(this.commitTask);
                    }
                    return this.commitTask;
                }
                else
                {
                    // There is nothing to run. Anyone waiting on the nested commit is released at
                    // once as successful.
                    if (waitCommitTask != null)
                    {
                        bool r;
                        r = waitCommitTask.Start(true);
                        (waitCommitTask).Dispose();
                        waitCommitTask = null;
                    }
                    return new DummyAsyncTask(true, callback, userState);
                }
            }
        }

        private void StartCommit(object userState)
        {
            lock (syncRoot)
            {
                Timer timer = commitTimer;
                if (timer != null)
                {
                    timer.Dispose();
                }
                commitTimer = null;

                if (commitingQueue == null)
                {
                    commitingQueue = new Queue();
                }

                // Queued tasks are moved out as one batch, paired with the current waiter. Tasks
                // added after this point belong to the next commit. The waiter field is reset, so
                // the next nesting gets a fresh one.
                Queue queue = null;
                lock (this.queue.SyncRoot)
                {
                    if (this.queue.Count > 0)
                    {
                        queue = new Queue(this.queue);
                        this.queue.Clear();
                    }
                }
                if (queue != null)
                {
                    lock ((commitingQueue).SyncRoot)
                    {
                        // With a batch count the tasks are handed over in batches of at most that
                        // many, each committed in a round of its own; the waiter goes with the
                        // last batch.
                        while (batchCount > 0 && queue.Count > batchCount)
                        {
                            Queue batch = new Queue();
                            while (batch.Count < batchCount)
                            {
                                batch.Enqueue(queue.Dequeue());
                            }
                            (commitingQueue).Enqueue(new CommitTask(batch, null));
                        }
                        (commitingQueue).Enqueue(new CommitTask(queue, waitCommitTask));
                        waitCommitTask = null;
                    }
                }
            }
            // The task is started outside syncRoot. Its worker takes syncRoot again at its end,
            // so starting it inside the lock could block if it runs synchronously.
            AsyncTask commitTask = (AsyncTask)userState;
            bool r = commitTask.Start();
        }

        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return WaitCommit(callback, userState, 0);
        }

        // waiting for calling DoCommit 
        private IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState, int delay)
        {
            if (level == 0)
            {
                return DoCommit(callback, userState, delay);
            }
            else
            {
                // Nested commits share one waiter until it has completed (the callback and
                // userState of the later calls are not attached to it). After that, a new one is
                // created for the next round.
                if (waitCommitTask == null || waitCommitTask.IsCompleted)
                {
                    waitCommitTask = new AsyncTask(callback, userState);
                }

                return waitCommitTask;
            }
        }

        public IAsyncTask WaitCommitTaskDone(SyncCompletedHandler callback, object userState)
        {
            lock (syncRoot)
            {
                // This returns the commit task when one has been created and is not yet finished.
                // Otherwise it returns an already completed task.
                if (commitTask != null)
                {
                    return commitTask;
                }
            }
            return new DummyAsyncTask(true, callback, userState);
        }

        /// <summary>
        /// Commits the queued batches one round after the other, until none is left or the commit
        /// task is cancelled or has failed.
        /// </summary>
        private bool CommitBatchesWorker(AsyncTask task, object userState)
        {
            bool r = true;
            try
            {
                bool more = true;
                while (more)
                {
                    r &= CommitWorker(task, userState);
                    lock ((commitingQueue).SyncRoot)
                    {
                        more = (commitingQueue).Count > 0 && !task.IsCancelled && !task.IsCompleted;
                    }
                }
            }
            finally
            {
                lock (syncRoot)
                {
                    // Clearing this lets the next DoCommit create a new commit task, and it lets
                    // cancelled tasks be removed from the queue again. A commit task created while
                    // this one ran is still running, so it is kept.
                    if (this.commitTask == task)
                    {
                        this.commitTask = null;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Commits one queued batch: Commiting, the batch's tasks, Commited.
        /// </summary>
        private bool CommitWorker(AsyncTask task, object userState)
        {
            bool r = true;
            CommitTask commitTask = null;
            // Each worker run takes exactly one batch, in the order StartCommit queued them. When
            // no batch is queued, the run does nothing and still reports true.
            lock ((commitingQueue).SyncRoot)
            {
                if ((commitingQueue).Count > 0)
                {
                    commitTask = (CommitTask)(commitingQueue).Dequeue();
                }
            }
            if (commitTask != null)
            {
                Queue queue = commitTask.queue;

                // This is published as a whole-array swap, so the readers of CommitingTasks and
                // GetCommitingTasks need no lock.
                commitingTasks = queue.ToArray();

                bool success = OnCommiting(task, userState);
                try
                {
                    while (queue.Count > 0)
                    {
                        Task t = (Task)queue.Dequeue();
                        if (!t.task.IsStarted)
                        {
                            // Every queued task is started with the commit task's outcome: the
                            // Commiting hook result, its cancellation and its error. Tasks already
                            // started elsewhere are skipped.
                            r &= t.task.StartWithStatus(true, success, task.IsCancelled, task.ErrorCode, task.ErrorText, task.Error);
                        }
                    }
                }
                catch (Exception e)
                {
                    (task).FireCompleted(e);
                }
                finally
                {
                    // The Commited hook and the release of the nested waiter run even when a task
                    // throws, so waiters are never left hanging.
                    bool success2 = OnCommited(task, userState);
                    commitingTasks = null;
                    if (commitTask.waitCommitTask != null)
                    {
                        bool r2 = (commitTask.waitCommitTask).Start(true);
                        (commitTask.waitCommitTask).Dispose();
                        commitTask.waitCommitTask = null;
                    }
                }
            }
            return r;
        }

        private bool OnCommiting(AsyncTask task, object userState)
        {
            bool success = true;
            AsyncTaskWorkCallback commiting = Commiting;
            if (commiting != null)
            {
                success = commiting(task, userState);
            }
            return success;
        }

        private bool OnCommited(AsyncTask task, object userState)
        {
            bool success = true;
            AsyncTaskWorkCallback commited = Commited;
            if (commited != null)
            {
                success = commited(task, userState);
            }
            return success;
        }

        public void AddTask(AsyncTask task)
        {
            if (task != null)
            {
                lock (queue.SyncRoot)
                {
                    (task).Canceling += new EventHandler(OnTaskCancel);
                    queue.Enqueue(new Task(level, task));
                }
            }
        }
        internal void AddTaskDelayCommit(AsyncTask task)
        {
            AddTask(task);
            if (task != null)
            {
                SynchronizationContext context = SynchronizationContext.Current;
                if (context != null)
                {
                    // Only one deferred commit is posted per batch. Later tasks added before it
                    // runs simply join that batch.
                    if (!isDelayCommiting)
                    {
                        (task).Waiting -= new EventHandler(OnDelayTaskStartWait);
                        (task).Waiting += new EventHandler(OnDelayTaskStartWait);
                        isDelayCommiting = true;
                        context.Post(DoCommit, null);
                    }
                }
                else
                {
                    // Without a synchronization context there is nothing to defer to, so the
                    // commit happens now.
                    DoCommit(null);
                }
            }
        }

        private void OnDelayTaskStartWait(object sender, EventArgs e)
        {
            if (isDelayCommiting)
            {
                DoCommit(null);
            }
        }

        /// <summary>
        /// Adds a task to be committed soon, like AddTaskDelayCommit, with the tasks committed in
        /// rounds of at most batchCount (0 or less: all in one round). Once batchCount tasks wait
        /// outside a transaction, they are committed at once instead of at the deferred commit.
        /// </summary>
        internal void AddTaskBatch(AsyncTask task, int batchCount)
        {
            lock (syncRoot)
            {
                this.batchCount = batchCount;
            }
            AddTaskDelayCommit(task);
            if (batchCount > 0 && level == 0 && isDelayCommiting && TaskCount >= batchCount)
            {
                DoCommit(null);
            }
        }

        internal IAsyncTask AddAndWaitCommit(AsyncTask task, SyncCompletedHandler completed, object userState)
        {
            AddTask(task);
            return WaitCommit(completed, userState, 0);
        }

        private void DoCommit(object userState)
        {
            isDelayCommiting = false;
            IAsyncTask task = WaitCommit(null, null);
        }

        private void OnTaskCancel(object sender, EventArgs e)
        {
            // A cancelled task is only taken out while no commit has started. Once a batch is
            // moved out, it stays in that batch.
            if (commitTask == null || !commitTask.IsStarted)
            {
                AsyncTask task = sender as AsyncTask;
                if (task != null)
                {
                    bool r = RemoveTask(task);
                }
            }
        }

        public bool RemoveTask(AsyncTask task)
        {
            bool removed = false;
            lock (queue.SyncRoot)
            {
                // The other tasks are moved out and back in their order, so the queue (and the
                // SyncRoot the other methods lock) stays the same object.
                Queue newQueue = new Queue();
                while (queue.Count > 0)
                {
                    object o = queue.Dequeue();
                    if (((Task)o).task != task)
                    {
                        newQueue.Enqueue(o);
                    }
                    else
                    {
                        removed = true;
                    }
                }
                foreach (object o in newQueue)
                {
                    queue.Enqueue(o);
                }
            }
            return removed;
        }

        public void ClearTask()
        {
            lock (queue.SyncRoot)
            {
                queue.Clear();
            }
        }

        public void ClearTask(int level)
        {
            lock (queue.SyncRoot)
            {
                Array tasks = queue.ToArray();
                queue.Clear();
                // Tasks are kept from the front while their level is below the given one. At the
                // first task at or above it, that task and every later one are dropped. For
                // example, levels 1,1,2,1 with level 2 keep only the first two.
                foreach (Task t in tasks)
                {
                    if (t.level < level)
                    {
                        queue.Enqueue(t);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        public ICollection<T> GetCommitingTasks<T>() where T : class, IAsyncTask
        {
            List<T> tasks = new List<T>();
            object[] o = commitingTasks;
            if (o != null)
            {
                foreach (Task t in o)
                {
                    GetChildTasks<T>(t.task, tasks);
                }
            }
            return tasks;
        }

        /// <summary>
        /// The walk is depth first, with a parent listed before its children. Every match at any
        /// depth is collected.
        /// </summary>
        private void GetChildTasks<T>(IAsyncTask parentTask, List<T> tasks) where T : class
        {
            T t = parentTask as T;
            if (t != null)
            {
                tasks.Add(t);
            }
            IMultiAsyncTask multiTask = parentTask as IMultiAsyncTask;
            if (multiTask != null)
            {
                foreach (IAsyncTask childTask in multiTask.Tasks)
                {
                    GetChildTasks<T>(childTask, tasks);
                }
            }
        }

        #endregion
    }
}

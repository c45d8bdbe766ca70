using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A unit of work that runs on a background thread when started (or inline with
    /// <see cref="Start(bool)"/> true), and completes once through its <see cref="Completed"/>
    /// handlers with its result, its error (an exception thrown by the work is caught into the event
    /// args) or its cancellation. The work is a callback given to the constructor or an override of
    /// <see cref="OnWork"/>. A task can run sub-tasks with <see cref="ExecuteTask(IAsyncTask)"/>;
    /// their progress is mapped into a share (weight, 0..1) of this task's progress. A task is
    /// also a command (<see cref="Execute"/>) that a queue or a container of tasks runs on its own
    /// thread, hearing of its end through <see cref="Complete"/> and <see cref="Executed"/>.
    /// </summary>
    public partial class AsyncTask : IAsyncTask, IAsyncTask2, IAsyncTaskExecution, ISchedulableAsyncTask, IAsyncResult, IDisposable
    {
        private const int StateCreated = 0;
        private const int StateStarted = 1;
        private const int StateCompleted = 2;

        private readonly object syncRoot = new object();
        private readonly ManualResetEvent doneEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent runningEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent cancelEvent = new ManualResetEvent(false);
        private readonly AsyncTaskWorkCallback work;

        private int state;
        private volatile bool cancelled;
        private bool disposed;
        private bool isSuccess;
        private Exception error;
        private int errorCode;
        private string errorText;
        private object result;
        private SyncResult syncResult = SyncResult.Doing;
        private TaskCompletedStatus completedStatus;
        private DateTime startTime;
        private bool completedSynchronously;

        private double progress;
        private int lastPercent;
        private AsyncTask parent;
        private double parentBase;
        private double parentWeight;
        private AsyncTask currentChild;
        private int stepCount;
        private int stepIndex;
        private double stepBase;

        private SingleAsyncTaskScheduler scheduler;

        /// <summary>
        /// The caller's state, handed back in the completion event args.
        /// </summary>
        protected object userState;

        /// <summary>
        /// The state handed to the work (callback or <see cref="OnWork"/>).
        /// </summary>
        protected object workUserState;

        public AsyncTask()
        {
            AutoStart = true;
        }

        public AsyncTask(SyncCompletedHandler completed, object userState)
            : this(null, null, completed, userState)
        {
        }

        public AsyncTask(AsyncTaskWorkCallback work)
            : this(work, null, null, null)
        {
        }

        public AsyncTask(AsyncTaskWorkCallback work, object workUserState)
            : this(work, workUserState, null, null)
        {
        }

        public AsyncTask(AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState)
            : this(null, work, workUserState, completed, userState)
        {
        }

        public AsyncTask(string name, AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState)
            : this()
        {
            Name = name;
            this.work = work;
            this.workUserState = workUserState;
            this.userState = userState;
            if (completed != null)
            {
                Completed += completed;
            }
        }

        #region NewTask

        /// <summary>
        /// Creates a named task whose work is <paramref name="work"/> with its work user state.
        /// </summary>
        public static AsyncTask NewTask(string name, AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, work, workUserState, completed, userState);
        }

        /// <summary>
        /// Creates a named task whose work takes no argument besides the task.
        /// </summary>
        public static AsyncTask NewTask(string name, Func<AsyncTask, bool> work, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, (task, state) => work(task), null, completed, userState);
        }

        /// <summary>
        /// Creates a named task whose work takes one typed argument.
        /// </summary>
        public static AsyncTask NewTask<T>(string name, AsyncTaskFunc<T> work, T arg, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, (task, state) => work(task, arg), null, completed, userState);
        }

        /// <summary>
        /// Creates a named task whose work takes two typed arguments.
        /// </summary>
        public static AsyncTask NewTask<T1, T2>(string name, Func<AsyncTask, T1, T2, bool> work, T1 arg1, T2 arg2, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, (task, state) => work(task, arg1, arg2), null, completed, userState);
        }

        /// <summary>
        /// Creates a named task whose work takes three typed arguments.
        /// </summary>
        public static AsyncTask NewTask<T1, T2, T3>(string name, Func<AsyncTask, T1, T2, T3, bool> work, T1 arg1, T2 arg2, T3 arg3, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, (task, state) => work(task, arg1, arg2, arg3), null, completed, userState);
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised once when the task completes (success, failure or cancellation).
        /// </summary>
        public event SyncCompletedHandler Completed;

        /// <summary>
        /// Raised when the progress percentage changes or a step is reported (the step name is the
        /// user state of the args).
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Raised when <see cref="Cancel"/> is called.
        /// </summary>
        public event EventHandler Canceling;

        /// <summary>
        /// Raised when someone starts to wait for a task that has not been started yet (so that an
        /// owner that defers starting it can start it now).
        /// </summary>
        public event EventHandler Waiting;

        /// <summary>
        /// Raised once when the task completes, after the <see cref="Completed"/> handlers; also
        /// when a task already completed is executed (see <see cref="Execute"/>).
        /// </summary>
        public event EventHandler Complete;

        /// <summary>
        /// Raised when <see cref="Execute"/> begins.
        /// </summary>
        public event EventHandler Executing;

        /// <summary>
        /// Raised when <see cref="Execute"/> ends, after the task has completed.
        /// </summary>
        public event EventHandler Executed;

        /// <summary>
        /// Raised when this task, or a sub-task it runs, reaches a step that asks the caller; the
        /// handler's answer is the step's outcome.
        /// </summary>
        public event EventHandler<AsyncTaskStepEventArgs> StepChanging;

        #endregion

        #region State

        public string Name { get; set; }

        /// <summary>
        /// Whether a scheduler that receives the task starts it itself (default true).
        /// </summary>
        public bool AutoStart { get; set; }

        public object UserState
        {
            get { return userState; }
        }

        public object WorkUserState
        {
            get { return workUserState; }
        }

        /// <summary>
        /// The caller's state (the same as <see cref="UserState"/>).
        /// </summary>
        public object AsyncState
        {
            get { return userState; }
        }

        /// <summary>
        /// Signalled once the task has completed.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get { return doneEvent; }
        }

        /// <summary>
        /// True when the task ran on the thread that started it (<see cref="Start(bool)"/> true).
        /// </summary>
        public bool CompletedSynchronously
        {
            get { return completedSynchronously; }
        }

        /// <summary>
        /// The lock that guards the state of the task.
        /// </summary>
        public object SyncRoot
        {
            get { return syncRoot; }
        }

        /// <summary>
        /// The object the work produced; handed to the completion args as their SyncResult.
        /// </summary>
        public virtual object Result
        {
            get { return result; }
            set { result = value; }
        }

        public bool IsStarted
        {
            get { return state >= StateStarted; }
        }

        public bool IsCompleted
        {
            get { return state == StateCompleted; }
        }

        public bool IsCancelled
        {
            get { return cancelled; }
        }

        /// <summary>
        /// True once the task has been cancelled (the same as <see cref="IsCancelled"/>).
        /// </summary>
        public bool UserAbort
        {
            get { return cancelled; }
        }

        /// <summary>
        /// True while the task is neither cancelled nor disposed.
        /// </summary>
        public bool CanContinue
        {
            get { return !cancelled && !disposed; }
        }

        public bool IsSuccess
        {
            get { return isSuccess; }
            set { isSuccess = value; }
        }

        public Exception Error
        {
            get { return error; }
            set { error = value; }
        }

        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        public string ErrorText
        {
            get { return errorText; }
            set { errorText = value; }
        }

        /// <summary>
        /// The result of the task once completed (<see cref="Device.SyncResult.Doing"/> before).
        /// </summary>
        public SyncResult SyncResult
        {
            get { return syncResult; }
            set { syncResult = value; }
        }

        public TaskCompletedStatus CompletedStatus
        {
            get { return completedStatus; }
            set { completedStatus = value; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
        }

        /// <summary>
        /// The start time of the task running this one as a sub-task, or this task's own.
        /// </summary>
        public DateTime ParentTaskStartTime
        {
            get { return parent != null ? parent.StartTime : startTime; }
        }

        /// <summary>
        /// The start time of the outermost task of the chain of sub-tasks.
        /// </summary>
        public DateTime RootTaskStartTime
        {
            get { return parent != null ? parent.RootTaskStartTime : startTime; }
        }

        #endregion

        #region Start, run and complete

        /// <summary>
        /// Starts the task on a background thread. Returns false if it was already started.
        /// </summary>
        public bool Start()
        {
            return Start(false);
        }

        void IAsyncTask.Start()
        {
            Start(false);
        }

        /// <summary>
        /// Starts the task; with <paramref name="synchronous"/> true the work runs on the calling
        /// thread and the result of the task is returned. Returns false if it was already started.
        /// </summary>
        public bool Start(bool synchronous)
        {
            lock (syncRoot)
            {
                if (state != StateCreated)
                {
                    return false;
                }
                state = StateStarted;
                startTime = DateTime.Now;
            }
            if (synchronous)
            {
                completedSynchronously = true;
                return Run();
            }
            Thread thread = new Thread(delegate () { Run(); });
            thread.IsBackground = true;
            thread.Name = Name ?? GetType().Name;
            thread.Start();
            return true;
        }

        /// <summary>
        /// Starts the task in the background and returns once it has reached
        /// <paramref name="expected"/>.
        /// </summary>
        public AsyncTask Start(ExpectTaskState expected)
        {
            Start(false);
            if (expected == ExpectTaskState.Completed)
            {
                doneEvent.WaitOne();
            }
            else if (expected == ExpectTaskState.Running)
            {
                WaitHandle.WaitAny(new WaitHandle[] { runningEvent, doneEvent });
            }
            return this;
        }

        /// <summary>
        /// Starts the task with the outcome of an enclosing operation: when that failed, was
        /// cancelled or threw, the task completes with that outcome without running its work.
        /// </summary>
        public bool StartWithStatus(bool synchronous, bool success, bool cancelled, int errorCode, string errorText, Exception error)
        {
            if (success && !cancelled && error == null)
            {
                return Start(synchronous);
            }
            lock (syncRoot)
            {
                if (state != StateCreated)
                {
                    return false;
                }
                state = StateStarted;
                startTime = DateTime.Now;
            }
            if (cancelled)
            {
                this.cancelled = true;
            }
            this.errorCode = errorCode;
            this.errorText = errorText;
            DoComplete(false, error);
            return false;
        }

        private bool Run()
        {
            try
            {
                SingleAsyncTaskScheduler s = scheduler;
                if (s != null)
                {
                    s.WaitTurn(this);
                }
                if (!cancelled)
                {
                    OnPreExecute();
                    runningEvent.Set();
                    bool ok = OnWork(workUserState);
                    DoComplete(ok, null);
                }
                else
                {
                    DoComplete(false, null);
                }
            }
            catch (Exception ex)
            {
                DoComplete(false, ex);
            }
            finally
            {
                SingleAsyncTaskScheduler s = scheduler;
                if (s != null)
                {
                    s.Remove(this);
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Called on the working thread before the work.
        /// </summary>
        protected virtual void OnPreExecute()
        {
        }

        /// <summary>
        /// The work of the task: runs the work callback if one was given, otherwise succeeds.
        /// </summary>
        protected virtual bool OnWork(object workUserState)
        {
            AsyncTaskWorkCallback w = work;
            return w == null || w(this, workUserState);
        }

        /// <summary>
        /// Completes the task once: records success and error, then raises the completion.
        /// Later calls are ignored.
        /// </summary>
        protected void DoComplete(bool success, Exception ex)
        {
            lock (syncRoot)
            {
                if (state == StateCompleted)
                {
                    return;
                }
                state = StateCompleted;
                if (ex != null)
                {
                    error = ex;
                    if (errorText == null)
                    {
                        errorText = ex.Message;
                    }
                }
                isSuccess = success && ex == null && !cancelled;
                syncResult = cancelled ? SyncResult.Cancel : (isSuccess ? SyncResult.Success : SyncResult.Failed);
                if (completedStatus == TaskCompletedStatus.None)
                {
                    completedStatus = cancelled ? TaskCompletedStatus.Cancel : (isSuccess ? TaskCompletedStatus.Success : TaskCompletedStatus.Failed);
                }
            }
            if (isSuccess)
            {
                SetProgress(1d);
            }
            SyncCompletedEventArgs e = GetCompletedEventArgs(isSuccess);
            try
            {
                OnCompleted(e);
            }
            catch (Exception handlerError)
            {
                Trace.WriteLine(string.Format("AsyncTask {0}: completion handler failed: {1}", Name, handlerError));
            }
            try
            {
                Raise(Complete);
            }
            catch (Exception handlerError)
            {
                Trace.WriteLine(string.Format("AsyncTask {0}: Complete handler failed: {1}", Name, handlerError));
            }
            finally
            {
                runningEvent.Set();
                doneEvent.Set();
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The completion args of this task for the given success.
        /// </summary>
        public SyncCompletedEventArgs GetCompletedEventArgs(bool success)
        {
            SyncResult r = cancelled ? SyncResult.Cancel : (success ? SyncResult.Success : SyncResult.Failed);
            return new SyncCompletedEventArgs(userState, r, errorCode, errorText, error, Result);
        }

        /// <summary>
        /// Raises <see cref="Completed"/>.
        /// </summary>
        protected virtual void OnCompleted(SyncCompletedEventArgs e)
        {
            SyncCompletedHandler handler = Completed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Completes the task from outside its work with the given success.
        /// </summary>
        public void FireCompleted(bool success)
        {
            DoComplete(success, null);
        }

        /// <summary>
        /// Completes the task from outside its work with the result set in
        /// <see cref="SyncResult"/>: success while it is still Doing or is Success, cancelled for
        /// Cancel, failed otherwise. Later completions are ignored.
        /// </summary>
        public void FireComplete()
        {
            SyncResult r = syncResult;
            if (r == SyncResult.Cancel)
            {
                cancelled = true;
            }
            DoComplete(r == SyncResult.Doing || r == SyncResult.Success, null);
        }

        /// <summary>
        /// Runs the task as a command on the calling thread: raises <see cref="Executing"/>, runs
        /// the task to its end (one started elsewhere is waited for), then raises
        /// <see cref="Executed"/>; so <see cref="Complete"/> always comes before Executed. A task
        /// that had already completed raises Complete again for the executor, which subscribed
        /// after the fact.
        /// </summary>
        public void Execute()
        {
            Raise(Executing);
            bool done;
            lock (syncRoot)
            {
                done = state == StateCompleted;
            }
            if (done)
            {
                Raise(Complete);
            }
            else if (!Start(true))
            {
                doneEvent.WaitOne();
            }
            Raise(Executed);
        }

        /// <summary>
        /// Completes the task from outside its work with an error.
        /// </summary>
        public void FireCompleted(Exception ex)
        {
            DoComplete(false, ex);
        }

        /// <summary>
        /// Completes the task from outside its work with the outcome of <paramref name="e"/>.
        /// </summary>
        public void FireCompleted(SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Cancel)
            {
                cancelled = true;
            }
            if (e.ErrorCode != 0)
            {
                errorCode = e.ErrorCode;
            }
            if (e.ErrorText != null)
            {
                errorText = e.ErrorText;
            }
            DoComplete(e.Result == SyncResult.Success, e.Error);
        }

        /// <summary>
        /// Asks the task to stop: <see cref="IsCancelled"/> turns true, a running sub-task is
        /// cancelled, and a task not started yet completes at once as cancelled.
        /// </summary>
        public virtual void Cancel()
        {
            bool notStarted;
            lock (syncRoot)
            {
                if (cancelled || state == StateCompleted)
                {
                    return;
                }
                cancelled = true;
                notStarted = state == StateCreated;
                if (notStarted)
                {
                    state = StateStarted;
                }
            }
            cancelEvent.Set();
            EventHandler canceling = Canceling;
            if (canceling != null)
            {
                canceling(this, EventArgs.Empty);
            }
            AsyncTask child = currentChild;
            if (child != null)
            {
                child.Cancel();
            }
            if (notStarted)
            {
                DoComplete(false, null);
            }
        }

        /// <summary>
        /// Blocks until the task has completed; returns true when it succeeded.
        /// </summary>
        public bool WaitDone()
        {
            return WaitDone(Timeout.Infinite);
        }

        /// <summary>
        /// Blocks until the task has completed or the time is up; returns true when it completed
        /// with success.
        /// </summary>
        public bool WaitDone(int millisecondsTimeout)
        {
            if (state == StateCreated)
            {
                EventHandler waiting = Waiting;
                if (waiting != null)
                {
                    waiting(this, EventArgs.Empty);
                }
            }
            return doneEvent.WaitOne(millisecondsTimeout) && isSuccess;
        }

        /// <summary>
        /// Waits for the given time, or less when the task is cancelled; returns false when it was
        /// cancelled.
        /// </summary>
        public bool Sleep(int millisecondsTimeout)
        {
            return !cancelEvent.WaitOne(millisecondsTimeout);
        }

        internal void SetScheduler(SingleAsyncTaskScheduler scheduler)
        {
            this.scheduler = scheduler;
        }

        #endregion

        #region Sub-tasks

        public bool ExecuteTask(IAsyncTask task)
        {
            return ExecuteTask(task, null, TaskStep.None, null, RemainWeight);
        }

        public bool ExecuteTask(IAsyncTask task, double weight)
        {
            return ExecuteTask(task, null, TaskStep.None, null, weight);
        }

        public bool ExecuteTask(AsyncTask task, string stepName, TaskStep step, double weight)
        {
            return ExecuteTask(task, stepName, step, null, weight);
        }

        /// <summary>
        /// Runs <paramref name="task"/> as a sub-task on this thread and returns its success. Its
        /// progress fills <paramref name="weight"/> (0..1) of this task's progress; cancelling this
        /// task cancels it. A task that is not an <see cref="AsyncTask"/>, or one already started,
        /// is waited for. The step (if named) is reported before and after.
        /// </summary>
        public bool ExecuteTask(IAsyncTask task, string stepName, TaskStep step, string message, double weight)
        {
            if (task == null || cancelled)
            {
                return false;
            }
            if (stepName != null)
            {
                OnStepChanging(stepName, step);
            }
            double start = progress;
            bool ok;
            AsyncTask child = task as AsyncTask;
            if (child != null)
            {
                child.parent = this;
                child.parentBase = start;
                child.parentWeight = Math.Max(0d, weight);
                currentChild = child;
                try
                {
                    ok = child.IsStarted ? WaitTaskDone(child, Timeout.Infinite) : child.Start(true);
                }
                finally
                {
                    currentChild = null;
                }
            }
            else
            {
                ok = WaitTaskDone(task, Timeout.Infinite);
            }
            SetProgress(start + Math.Max(0d, weight));
            if (stepName != null)
            {
                OnStepChanged(stepName, step, ok ? TaskCompletedStatus.Success : TaskCompletedStatus.Failed);
            }
            return ok;
        }

        public bool WaitTaskDone(IAsyncTask task)
        {
            return WaitTaskDone(task, Timeout.Infinite);
        }

        /// <summary>
        /// Waits for <paramref name="task"/> and counts <paramref name="weight"/> of this task's
        /// progress once it is done.
        /// </summary>
        public bool WaitTaskDone(IAsyncTask task, double weight)
        {
            double start = progress;
            bool ok = WaitTaskDone(task, Timeout.Infinite);
            SetProgress(start + Math.Max(0d, weight));
            return ok;
        }

        public bool WaitTaskDone(IAsyncTask task, int millisecondsTimeout, string stepName, TaskStep step, string message, double weight)
        {
            if (stepName != null)
            {
                OnStepChanging(stepName, step);
            }
            double start = progress;
            bool ok = WaitTaskDone(task, millisecondsTimeout);
            SetProgress(start + Math.Max(0d, weight));
            return ok;
        }

        /// <summary>
        /// Waits until <paramref name="task"/> has completed (an <see cref="AsyncTask"/> not started
        /// yet is started), this task is cancelled, or the time (ms, -1 for none) is up. Returns
        /// true when the task completed with success in time.
        /// </summary>
        public bool WaitTaskDone(IAsyncTask task, int millisecondsTimeout)
        {
            if (task == null)
            {
                return false;
            }
            AsyncTask asyncTask = task as AsyncTask;
            if (asyncTask != null && !asyncTask.IsStarted)
            {
                asyncTask.Start(false);
            }
            WaitHandle handle = asyncTask != null ? asyncTask.doneEvent : (task as IAsyncResult)?.AsyncWaitHandle;
            if (handle == null)
            {
                return task.WaitDone();
            }
            int index = WaitHandle.WaitAny(new WaitHandle[] { handle, cancelEvent }, millisecondsTimeout);
            if (index != 0)
            {
                return false;
            }
            if (asyncTask != null)
            {
                return asyncTask.IsSuccess;
            }
            IAsyncTask2 task2 = task as IAsyncTask2;
            return task2 == null || task2.IsSuccess;
        }

        #endregion

        #region Progress and steps

        /// <summary>
        /// The share (0..1) of this task's progress not yet done.
        /// </summary>
        public double RemainWeight
        {
            get { return Math.Max(0d, 1d - progress); }
        }

        /// <summary>
        /// The weight for the next step: the share of one of the steps left when
        /// <see cref="StepCount"/> is set, otherwise all that remains.
        /// </summary>
        public double AutoRemainWeight
        {
            get
            {
                int left = stepCount - stepIndex;
                return left > 0 ? RemainWeight / left : RemainWeight;
            }
        }

        public int LastPercent
        {
            get { return lastPercent; }
        }

        /// <summary>
        /// The last progress reported, 0 to 100.
        /// </summary>
        public int ProgressPercentage
        {
            get { return lastPercent; }
        }

        /// <summary>
        /// The number of equal steps the remaining progress is divided into.
        /// </summary>
        public int StepCount
        {
            get { return stepCount; }
            set
            {
                stepCount = Math.Max(0, value);
                stepIndex = 0;
                stepBase = progress;
            }
        }

        /// <summary>
        /// The number of steps done.
        /// </summary>
        public int StepIndex
        {
            get { return stepIndex; }
        }

        private double StepShare
        {
            get { return stepCount > 0 ? (1d - stepBase) / stepCount : 0d; }
        }

        /// <summary>
        /// One more step is done.
        /// </summary>
        public void IncStep()
        {
            if (stepIndex < stepCount)
            {
                stepIndex++;
            }
            SetProgress(stepBase + StepShare * stepIndex);
        }

        /// <summary>
        /// One more step to do.
        /// </summary>
        public void IncStepCount()
        {
            stepCount++;
        }

        /// <summary>
        /// Progress (percent) inside the current step.
        /// </summary>
        public void ReportStepProgress(int percent)
        {
            double inStep = Math.Min(100, Math.Max(0, percent)) / 100d;
            SetProgress(stepBase + StepShare * (stepIndex + inStep));
        }

        /// <summary>
        /// Sets the progress of the task to <paramref name="percent"/>.
        /// </summary>
        public void OnProgress(int percent)
        {
            SetProgress(percent / 100d);
        }

        /// <summary>
        /// Sets the progress and reports <paramref name="message"/> with it.
        /// </summary>
        public void OnProgress(int percent, string message)
        {
            SetProgress(percent / 100d, message, true);
        }

        /// <summary>
        /// Sets the progress to <paramref name="percent"/> and reports it with
        /// <paramref name="progressState"/> as the user state of the event args, even when the
        /// percentage has not changed.
        /// </summary>
        protected void ReportProgress(int percent, object progressState)
        {
            SetProgress(percent / 100d, progressState, true);
        }

        /// <summary>
        /// Adds <paramref name="weight"/> (a share of the whole task) to the progress.
        /// </summary>
        public void OnProgressIncrementWeight(double weight)
        {
            SetProgress(progress + weight);
        }

        /// <summary>
        /// A step worth <paramref name="weight"/> of the task is done.
        /// </summary>
        public void OnStepChanged(double weight)
        {
            SetProgress(progress + weight);
        }

        /// <summary>
        /// Step <paramref name="step"/> is done; it was worth <paramref name="weight"/> of the task.
        /// </summary>
        public void OnStepChanged(int step, double weight)
        {
            stepIndex = step;
            SetProgress(progress + weight);
        }

        /// <summary>
        /// Reports that the named step has been reached.
        /// </summary>
        public void OnStepChanged(string stepName)
        {
            SetProgress(progress, stepName, true);
        }

        /// <summary>
        /// Reports that the named step ended with <paramref name="status"/>.
        /// </summary>
        public void OnStepChanged(string stepName, object stepState, TaskCompletedStatus status)
        {
            SetProgress(progress, stepName, true);
        }

        /// <summary>
        /// Reports that the named step ended with <paramref name="status"/>; it was worth
        /// <paramref name="weight"/> of the task.
        /// </summary>
        public void OnStepChanged(string stepName, object stepState, double weight, int index, TaskCompletedStatus status)
        {
            SetProgress(progress + weight, stepName, true);
        }

        /// <summary>
        /// Takes on a step change passed on from another task (its step name, state, weight,
        /// index and status) as a step change of this task.
        /// </summary>
        protected virtual void OnStepChanged(IAsyncTaskStepEventArgs e)
        {
            if (e != null)
            {
                OnStepChanged(e.StepName, e.StepState, e.Weight, e.Index, e.Status);
            }
        }

        /// <summary>
        /// Reports that the named step begins.
        /// </summary>
        public void OnStepChanging(string stepName, TaskStep step)
        {
            SetProgress(progress, stepName, true);
        }

        /// <summary>
        /// Reports that the named step begins, with the step's own state.
        /// </summary>
        public void OnStepChanging(string stepName, object stepState)
        {
            SetProgress(progress, stepName, true);
        }

        /// <summary>
        /// Reports that the named step ended, with the step's own state.
        /// </summary>
        public void OnStepChanged(string stepName, object stepState)
        {
            OnStepChanged(stepName, stepState, TaskCompletedStatus.Success);
        }

        /// <summary>
        /// Reports that the named step begins and asks the <see cref="StepChanging"/> handlers;
        /// returns false when the task has been cancelled or a handler cancels the step, and hands
        /// back the handler's state for the step.
        /// </summary>
        public bool OnStepChanging(string stepName, TaskStep step, string reason, bool retry, out object stepUserState)
        {
            SetProgress(progress, stepName, true);
            AsyncTaskStepEventArgs e = new AsyncTaskStepEventArgs(stepName, step, reason, retry);
            OnStepChanging(e);
            stepUserState = e.StepUserState;
            return !cancelled && !e.Cancel;
        }

        /// <summary>
        /// Raises <see cref="StepChanging"/>, then passes the step on to the task that runs this
        /// one as its sub-task.
        /// </summary>
        private void OnStepChanging(AsyncTaskStepEventArgs e)
        {
            EventHandler<AsyncTaskStepEventArgs> handler = StepChanging;
            if (handler != null)
            {
                handler(this, e);
            }
            AsyncTask p = parent;
            if (p != null && p.currentChild == this)
            {
                p.OnStepChanging(e);
            }
        }

        private void SetProgress(double value)
        {
            SetProgress(value, null, false);
        }

        private void SetProgress(double value, object state, bool always)
        {
            value = Math.Min(1d, Math.Max(0d, value));
            progress = value;
            int percent = (int)Math.Round(value * 100d);
            bool changed = percent != lastPercent;
            lastPercent = percent;
            if (changed || always)
            {
                ProgressChangedEventHandler handler = ProgressChanged;
                if (handler != null)
                {
                    handler(this, new ProgressChangedEventArgs(percent, state));
                }
            }
            AsyncTask p = parent;
            if (p != null && p.currentChild == this)
            {
                p.SetProgress(parentBase + parentWeight * value, state, always);
            }
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Marks the task disposed (<see cref="CanContinue"/> turns false) and leaves its
        /// scheduler. The wait handles stay open, since waiters may still be blocked on them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                disposed = true;
                SingleAsyncTaskScheduler s = scheduler;
                if (s != null && state == StateCreated)
                {
                    s.Remove(this);
                }
            }
        }

        #endregion
    }
}

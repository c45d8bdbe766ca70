using System;
using System.Threading;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.IOS.Tests
{
    public class AsyncTaskTests
    {
        private static SyncCompletedEventArgs RunInBackground(AsyncTaskWorkCallback work, object workState)
        {
            SyncCompletedEventArgs args = null;
            AsyncTask task = new AsyncTask(work, workState, (s, e) => args = e, "state");
            Assert.True(task.Start());
            Assert.True(task.WaitDone(5000) || task.IsCompleted);
            return args;
        }

        [Fact]
        public void CompletesWithResultThroughHandlerOnAnotherThread()
        {
            int caller = Thread.CurrentThread.ManagedThreadId;
            int worker = caller;
            SyncCompletedEventArgs e = RunInBackground((t, s) =>
            {
                worker = Thread.CurrentThread.ManagedThreadId;
                t.Result = (string)s + "!";
                return true;
            }, "work");

            Assert.NotEqual(caller, worker);
            Assert.Equal(SyncResult.Success, e.Result);
            Assert.True(e.IsSuccessCompleted);
            Assert.Equal("work!", e.SyncResult);
            Assert.Equal("state", e.UserState);
        }

        [Fact]
        public void WorkThatThrowsOrReturnsFalseFails()
        {
            SyncCompletedEventArgs thrown = RunInBackground((t, s) => { throw new InvalidOperationException("boom"); }, null);
            Assert.Equal(SyncResult.Failed, thrown.Result);
            Assert.IsType<InvalidOperationException>(thrown.Error);
            Assert.Equal("boom", thrown.ErrorText);

            SyncCompletedEventArgs refused = RunInBackground((t, s) => false, null);
            Assert.Equal(SyncResult.Failed, refused.Result);
            Assert.Null(refused.Error);
        }

        [Fact]
        public void CancelStopsRunningWorkAndCompletesCancelled()
        {
            SyncCompletedEventArgs args = null;
            ManualResetEvent started = new ManualResetEvent(false);
            AsyncTask task = new AsyncTask((t, s) =>
            {
                started.Set();
                while (t.Sleep(20)) { }
                return true;
            }, null, (s, e) => args = e, null);
            task.Start();
            Assert.True(started.WaitOne(5000));
            task.Cancel();

            Assert.False(task.WaitDone(5000));
            Assert.True(task.IsCompleted);
            Assert.Equal(SyncResult.Cancel, args.Result);
            Assert.True(args.Cancelled);
        }

        [Fact]
        public void SubTaskFailureAndProgressReachTheParent()
        {
            int lastPercent = -1;
            AsyncTask parent = new AsyncTask((t, s) =>
            {
                bool first = t.ExecuteTask(new AsyncTask((c, cs) => { c.OnProgress(50); return true; }), 0.5);
                bool second = t.ExecuteTask(new AsyncTask((c, cs) => false), 0.25);
                return first && !second && Math.Abs(t.RemainWeight - 0.25) < 1e-9;
            });
            parent.ProgressChanged += (s, e) => lastPercent = e.ProgressPercentage;

            Assert.True(parent.Start(true));
            Assert.Equal(100, lastPercent);
        }

        [Fact]
        public void ExecuteReportsCompleteBeforeExecutedAlsoForAFinishedTask()
        {
            AsyncTask task = new AsyncTask((t, s) => false);
            string order = "";
            task.Complete += (s, e) => order += ((AsyncTask)s).SyncResult == SyncResult.Failed ? "F," : "?,";
            task.Executed += (s, e) => order += "E,";

            task.Execute();
            task.Execute();

            Assert.Equal("F,E,F,E,", order);
        }

        [Fact]
        public void AMultiTaskRunWaitsForItsLastTaskWhenAnEarlierOneReportsLate()
        {
            ManualResetEvent slowHandler = new ManualResetEvent(false), secondRuns = new ManualResetEvent(false);
            ManualResetEvent secondEnds = new ManualResetEvent(false);
            AsyncTask first = new AsyncTask((t, s) => true, null, (s, e) => slowHandler.WaitOne(5000), null);
            first.Start();
            while (!first.IsCompleted) Thread.Sleep(5);
            MultiAsyncTask run = new MultiAsyncTask(null, null);
            run.Add(first);
            run.Add(new AsyncTask((t, s) => { secondRuns.Set(); return secondEnds.WaitOne(5000); }, null, null, null));
            run.Start();
            Assert.True(secondRuns.WaitOne(5000));

            // The first task, run elsewhere, reports Complete only now, while the second runs.
            slowHandler.Set();
            Assert.True(first.WaitDone(5000));
            Assert.False(run.IsCompleted);
            secondEnds.Set();
            Assert.True(run.WaitDone(5000));
        }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task with nothing to do, returned where there is nothing to run: it is completed at
    /// construction with the given result, and its handler is called at once.
    /// </summary>
    public class DummyAsyncTask : AsyncTask
    {
        public DummyAsyncTask(bool success, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            StartWithStatus(true, success, false, 0, null, null);
        }

        public DummyAsyncTask(bool success, SyncItemCompletedHandler itemCompleted, object userState)
            : base(null, userState)
        {
            if (itemCompleted != null)
            {
                Completed += delegate (object sender, SyncCompletedEventArgs e)
                {
                    itemCompleted(sender, new SyncItemCompletedEventArgs(e.UserState, null, e.Result, e.ErrorCode, e.ErrorText, SyncItemAction.Exec));
                };
            }
            StartWithStatus(true, success, false, 0, null, null);
        }
    }
}

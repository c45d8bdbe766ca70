namespace ZALRELIN.Device
{
    /// <summary>
    /// The work of an <see cref="AsyncTask"/> given as a method: it receives the running task (for
    /// progress and cancellation) and the work user state, and returns whether the work succeeded.
    /// </summary>
    public delegate bool AsyncTaskWorkCallback(AsyncTask task, object userState);
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Called when an asynchronous task (or a list/manager operation) has finished; the event args
    /// carry the result, the error and the caller's user state.
    /// </summary>
    public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);
}

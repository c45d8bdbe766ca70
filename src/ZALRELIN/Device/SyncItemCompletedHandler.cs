namespace ZALRELIN.Device
{
    /// <summary>
    /// Called when the save (add, modify, delete) of one data item has finished.
    /// </summary>
    public delegate void SyncItemCompletedHandler(object sender, SyncItemCompletedEventArgs e);
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Tells the caller of an app-list transfer which apps could not be moved.
    /// </summary>
    public delegate void SyncAppListHandle(object sender, SyncAppListEventArgs e);
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Receives one page of results of a running read, such as a file search.
    /// </summary>
    public delegate void SyncPageReadHandler(object userState, SyncPageReadEventArgs e);
}

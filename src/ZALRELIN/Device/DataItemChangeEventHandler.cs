namespace ZALRELIN.Device
{
    /// <summary>
    /// Handles the ItemChanged event of a data item list.
    /// </summary>
    public delegate void DataItemChangeEventHandler(object sender, DataItemChangeEventArgs e);
}

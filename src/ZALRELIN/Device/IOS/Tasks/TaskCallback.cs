namespace ZALRELIN.Device.IOS.Tasks
{
    /// <summary>
    /// Called once when a device task has finished, with its result and the caller's data.
    /// </summary>
    internal delegate void TaskCallback(object sender, TaskEventArgs args);
}

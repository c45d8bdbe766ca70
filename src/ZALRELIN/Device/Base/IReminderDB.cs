namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A reminders database the reminder tasks write to.
    /// </summary>
    public interface IReminderDB
    {
        /// <summary>
        /// Writes the reminder; the number of rows changed (0 when nothing was written).
        /// </summary>
        int UpdateItem(BaseIOSReminder item);

        /// <summary>
        /// Removes every reminder; the number of rows removed, negative on failure.
        /// </summary>
        int ClearAll();
    }
}

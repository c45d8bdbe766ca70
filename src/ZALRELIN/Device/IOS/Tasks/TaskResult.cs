namespace ZALRELIN.Device.IOS.Tasks
{
    /// <summary>
    /// How a device task ended.
    /// </summary>
    internal enum TaskResult
    {
        /// <summary>Not finished yet.</summary>
        None,
        /// <summary>The body returned true.</summary>
        Done,
        /// <summary>The body returned false or threw.</summary>
        Failed
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Something whose progress is reported as a percentage.
    /// </summary>
    public interface ITaskProgresser
    {
        /// <summary>
        /// Reports the progress, 0 to 100.
        /// </summary>
        void OnProgress(int percent);

        /// <summary>
        /// The last progress reported, 0 to 100.
        /// </summary>
        int ProgressPercentage { get; }
    }
}

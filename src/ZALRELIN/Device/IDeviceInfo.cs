namespace ZALRELIN.Device
{
    /// <summary>
    /// The device's identity and state.
    /// </summary>
    public interface IDeviceInfo
    {
        /// <summary>
        /// The subscriber identity of the SIM card; empty without one.
        /// </summary>
        string IMSI { get; }
    }
}

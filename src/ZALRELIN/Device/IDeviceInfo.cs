namespace ZALRELIN.Device
{
    /// <summary>
    /// What is known about a connected phone.
    /// </summary>
    public interface IDeviceInfo
    {
        /// <summary>
        /// The subscriber identity of the SIM; empty when the phone reports none.
        /// </summary>
        string IMSI { get; }
    }
}

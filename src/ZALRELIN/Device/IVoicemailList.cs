namespace ZALRELIN.Device
{
    /// <summary>
    /// The voicemails of the device.
    /// </summary>
    public interface IVoicemailList
    {
    }
}

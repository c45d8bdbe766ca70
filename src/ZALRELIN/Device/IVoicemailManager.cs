namespace ZALRELIN.Device
{
    /// <summary>
    /// Reads the voicemails of the device.
    /// </summary>
    public interface IVoicemailManager
    {
        IVoicemailList Voicemails { get; }
    }
}

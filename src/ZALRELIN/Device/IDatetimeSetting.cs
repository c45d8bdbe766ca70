namespace ZALRELIN.Device
{
    /// <summary>
    /// The date, time and time zone of the phone.
    /// </summary>
    public interface IDatetimeSetting
    {
    }
}

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Name of a chat member, kept by the Kik and Viber thread loads per member row id.
    /// </summary>
    internal sealed class SmsContactName
    {
    }
}

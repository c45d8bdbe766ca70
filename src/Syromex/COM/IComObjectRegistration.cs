namespace Syromex.COM
{
    /// <summary>
    /// A server object that tells how it is reached, so its user releases it the right way.
    /// </summary>
    public interface IComObjectRegistration
    {
        ComRegistrationConnectionType ConnectionType { get; }
    }
}

namespace Syromex.COM
{
    /// <summary>
    /// Where a server object lives: in this process (the default), in a local COM server
    /// process, or behind .NET remoting.
    /// </summary>
    public enum ComRegistrationConnectionType
    {
        InProcess = 0,
        LocalServer = 1,
        Remoting = 2,
    }
}

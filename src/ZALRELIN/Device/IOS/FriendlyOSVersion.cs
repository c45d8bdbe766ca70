namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The Windows release the process runs on, in release order so that versions can be compared
    /// with &gt;= (OSUtils.IsWindowsXPOrUp, OSUtils.IsVistaOrUp). 0 when the system is none of these
    /// (not Windows, or not recognised).
    /// </summary>
    public enum FriendlyOSVersion
    {
        WindowsNt3 = 1,
        Windows95,
        WindowsNt4,
        Windows98,
        WindowsMe,
        Windows2000,
        WindowsXp,
        Windows2003,
        WindowsVista,
        Windows7,

        /// <summary>
        /// Windows 8 or later (or NT 6.2 and up as the system reports it).
        /// </summary>
        Windows7Up,
    }
}

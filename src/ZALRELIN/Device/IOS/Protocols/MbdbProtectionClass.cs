namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Data protection class written in a backup manifest record (one byte). 1 to 4 are the iOS
    /// file protection classes A to D (Complete, CompleteUnlessOpen,
    /// CompleteUntilFirstUserAuthentication, None); 0 leaves the class unspecified (folders);
    /// BackupThisDeviceOnly marks a file restored only to the device it came from. The other names
    /// are the callers' names for the same classes.
    /// </summary>
    public enum MbdbProtectionClass : byte
    {
        Unspecified = 0,
        Normal = Unspecified,
        Complete = 1,
        Protected = Complete,
        NSFileProtectionCompleteUnlessOpen = 2,
        BackgroundOnly = NSFileProtectionCompleteUnlessOpen,
        NSFileProtectionCompleteUntilFirstUserAuthentication = 3,
        CompleteUntilFirstUserAuthentication = NSFileProtectionCompleteUntilFirstUserAuthentication,
        AccessAfterFirstUserAuth = NSFileProtectionCompleteUntilFirstUserAuthentication,
        UntilFirstAuthenticate = NSFileProtectionCompleteUntilFirstUserAuthentication,
        ClassC = NSFileProtectionCompleteUntilFirstUserAuthentication,
        ProtectionClassC = NSFileProtectionCompleteUntilFirstUserAuthentication,
        Logged = NSFileProtectionCompleteUntilFirstUserAuthentication,
        None = 4,
        ProtectionClassNone = None,
        Unprotected = None,
        BackupThisDeviceOnly = 5,
    }
}

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Results of a lockdown session start (AMDevice.StartSession), as MobileDevice returns them:
    /// 0 or a 0xE8000000-based code read as a signed int.
    /// </summary>
    public enum LockdownErrorCode
    {
        Success = 0,

        /// <summary>0xE8000013: the device's answer could not be read.</summary>
        MalformedResponse = unchecked((int)0xE8000013),

        /// <summary>0xE800001A: a passcode locks the device.</summary>
        DeviceLocked = unchecked((int)0xE800001A),

        /// <summary>0xE8000025 (-402653147): no valid pairing for the session.</summary>
        SessionInvalid = unchecked((int)0xE8000025),

        /// <summary>0xE8000027: the device is not activated.</summary>
        ActivationRequired = unchecked((int)0xE8000027),

        /// <summary>0xE800005C (-402653092): the device did not answer in time.</summary>
        ReceiveTimeout = unchecked((int)0xE800005C),

        /// <summary>0xE800008F: the device refuses pairing over this connection.</summary>
        PairingProhibited = unchecked((int)0xE800008F),

        /// <summary>0xE8000096: the user has not accepted ("Trust") the computer.</summary>
        UserAcceptChange = unchecked((int)0xE8000096)
    }
}

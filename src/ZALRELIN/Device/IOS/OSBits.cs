namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Whether the operating system is 32-bit or 64-bit.
    /// </summary>
    public enum OSBits
    {
        X32 = 32,
        X64 = 64,
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// The kind of link made on the device; the values are those of the AFC make-link request.
    /// </summary>
    public enum FileLinkType
    {
        HardLink = 1,
        SymbolicLink = 2,
    }
}

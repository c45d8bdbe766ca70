namespace ZALRELIN.Device
{
    /// <summary>
    /// How an item of a backup operation is rated; the operations pass Undefined when they rate
    /// nothing.
    /// </summary>
    public enum AppraisalType
    {
        Undefined = 0,
    }
}

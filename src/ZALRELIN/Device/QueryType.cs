namespace ZALRELIN.Device
{
    /// <summary>
    /// What a query sent to the helper app on the phone asks: a plain state query, whether a search
    /// is still running, or to add applications.
    /// </summary>
    public enum QueryType
    {
        Normal = 0,
        QueryRunning,
        AddApplications,
    }
}

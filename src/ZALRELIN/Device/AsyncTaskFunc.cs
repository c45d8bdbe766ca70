namespace ZALRELIN.Device
{
    /// <summary>
    /// The work of an <see cref="AsyncTask"/> that takes one typed argument; returns whether the
    /// work succeeded.
    /// </summary>
    public delegate bool AsyncTaskFunc<T>(AsyncTask task, T arg);
}

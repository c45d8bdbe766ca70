using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// One visited page of the device's browser history.
    /// </summary>
    public interface IBrowserHistory
    {
        int Id { get; }
        string Title { get; set; }
        string Url { get; set; }
        DateTime VisitTime { get; set; }
        int VisitCount { get; set; }
    }
}

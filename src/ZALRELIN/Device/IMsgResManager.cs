using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Manager of one chat store: its threads.
    /// </summary>
    public interface IMsgResManager
    {
        IMsgThreadList Threads { get; }
    }
}

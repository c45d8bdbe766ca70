using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The text message threads of the device.
    /// </summary>
    public interface ISmsThreadList
    {
        /// <summary>Adds a new thread with the numbers of its members and the time of its last message.</summary>
        ISmsThread Add(int id, string[] numbers, DateTime lastTime);

        /// <summary>The thread with the id; null when there is none.</summary>
        ISmsThread Find(int id);

        /// <summary>The thread whose members are the numbers; null when there is none.</summary>
        ISmsThread Find(string[] numbers);
    }
}

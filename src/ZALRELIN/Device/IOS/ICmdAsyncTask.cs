/*
 * Combines task, command, progress and IAsyncResult contracts, adding Executing, Executed and
 * Complete events.
 */
using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    public interface ICmdAsyncTask : IAsyncTask, ICommand, IProgress, IAsyncResult, ITaskProgresser
    {
        event EventHandler Complete;

        event EventHandler Executed;

        event EventHandler Executing;
    }
}

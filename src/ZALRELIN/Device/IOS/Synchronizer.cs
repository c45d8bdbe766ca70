using System;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Runs commands one at a time, in the order they were queued, on its own worker thread, so
    /// that the commands of a session never overlap. Before each command runs,
    /// <see cref="TaskExecuting"/> lets its handlers cancel it.
    /// </summary>
    public class Synchronizer
    {
        private readonly List<ICommand> queue = new List<ICommand>();
        private Thread worker;

        /// <summary>
        /// Raised on the worker thread just before a command runs; a handler that sets Cancel
        /// drops the command.
        /// </summary>
        public event CommadExecuteHandler TaskExecuting;

        /// <summary>
        /// True once the worker thread runs.
        /// </summary>
        public bool IsActive
        {
            get
            {
                Thread w = worker;
                return w != null && w.IsAlive;
            }
        }

        /// <summary>
        /// Starts the worker thread; commands queued before are run then. Starting again does
        /// nothing.
        /// </summary>
        public void Start()
        {
            lock (queue)
            {
                if (worker != null)
                {
                    return;
                }
                worker = new Thread(Run);
                worker.IsBackground = true;
                worker.Name = "Synchronizer";
                worker.Start();
            }
        }

        /// <summary>
        /// Queues <paramref name="command"/> to run after the commands queued before it, and
        /// returns at once.
        /// </summary>
        public void BeginInvoke(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            lock (queue)
            {
                queue.Add(command);
                Monitor.Pulse(queue);
            }
        }

        /// <summary>
        /// Takes the first queued command equal to <paramref name="command"/> out of the queue,
        /// if it has not run yet. Returns whether one was taken out.
        /// </summary>
        public bool RemoveInvoke(ICommand command)
        {
            lock (queue)
            {
                int index = queue.IndexOf(command);
                if (index < 0)
                {
                    return false;
                }
                queue.RemoveAt(index);
                return true;
            }
        }

        private void Run()
        {
            while (true)
            {
                ICommand command;
                lock (queue)
                {
                    while (queue.Count == 0)
                    {
                        Monitor.Wait(queue);
                    }
                    command = queue[0];
                    queue.RemoveAt(0);
                }
                try
                {
                    CommadExecuteArgs args = new CommadExecuteArgs(command);
                    CommadExecuteHandler executing = TaskExecuting;
                    if (executing != null)
                    {
                        executing(this, args);
                    }
                    if (!args.Cancel)
                    {
                        command.Execute();
                    }
                }
                catch (Exception ex)
                {
                    // One failing command must not stop the commands queued after it.
                    Loger.Error("Synchronizer: command failed", ex);
                }
            }
        }
    }
}

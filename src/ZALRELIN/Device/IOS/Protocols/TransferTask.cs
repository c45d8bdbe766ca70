using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace ZALRELIN.Device.IOS.Protocols
{
    public class TransferTask : AsyncTask
    {
        private object owner;
        public TransferTask(SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        { }

        internal void DoFail(Exception ex)
        {
            DoComplete(false, ex);
        }

        internal void HostIt(object owner)
        {
            this.owner = owner;
        }

        internal void UnHostIt()
        {
            this.owner = null;
            this.Dispose();
        }

        internal object Owner { get { return owner; } }

        protected bool IsFailed { get { return !IsSuccess; } }
    }

    internal class TransferChannel : IDisposable
    {
        object owner;
        string channelName;
        TransferQueue transferQueue;
        Thread transferThread;
        AutoResetEvent transferEvent;
        TransferTask transingItem;

        bool terminated = false;
        int suspendCount = 0;

        public TransferChannel(object owner, string channelName)
        {
            this.owner = owner;
            this.channelName = channelName;
            transferQueue = new TransferQueue();
        }

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            terminated = true;
            if (disposing)
                Abort();

            transferQueue.Clear();

            EventWaitHandle transferEvt = transferEvent;

            if (transferThread != null)
            {
                Thread thread = transferThread;
                transferThread = null;
                terminated = true;
                if (thread.IsAlive)
                {
                    bool ret = transferEvt.Set();
                    Thread.Sleep(1);
                }
            }

            transferEvt = transferEvent;
            if (transferEvt != null)
            {
                transferEvent = null;
                transferEvt.Close();
            }
        }

        #endregion

        #region Suspend & Resume

        public void Suspend()
        {
            ++suspendCount;
        }

        public bool Resume()
        {
            bool ret = transferQueue.Count > 0;
            --suspendCount;
            if (suspendCount == 0)
            {
                EventWaitHandle transferEvt = transferEvent;
                if (transferEvt != null)
                {
                    bool retb = transferEvt.Set();
                }

                return ret;
            }
            return false;
        }
        #endregion

        public void Abort()
        {
            lock (transferQueue.SyncRoot)
            {
                while (transferQueue.Count > 0)
                {
                    TransferTask item = transferQueue.Dequeue();
                    item.DoFail(null);
                    item.UnHostIt();
                }
            }

            EventWaitHandle transferEvt = transferEvent;
            if (transferEvt != null)
            {
                bool ret = transferEvt.Set();
            }
            bool reta = CancelTransingItem();
        }

        public void Add(TransferTask item)
        {
            lock (transferQueue.SyncRoot)
            {
                if (!terminated)
                {
                    transferQueue.Enqueue(item);
                    InitThread();
                }
                else
                {
                    item.DoFail(null);
                }
            }
        }

        public void Add(TransferTask[] items)
        {
            lock (transferQueue.SyncRoot)
            {
                if (!terminated)
                {
                    transferQueue.Enqueue(items);
                    InitThread();
                }
                else
                {
                    foreach (TransferTask item in items)
                        item.DoFail(null);
                }
            }
        }

        void InitThread()
        {
            if (transferEvent == null)
                transferEvent = new AutoResetEvent(false);
            if (transferThread == null || !transferThread.IsAlive)
            {
                transferThread = new Thread(TransferThreadProc);
                transferThread.Name = channelName;
                transferThread.IsBackground = true;
                transferThread.Start();
            }
            if (suspendCount == 0)
            {
                transferEvent.Reset();
                bool ret = transferEvent.Set();
            }
        }

        private void TransferThreadProc()
        {
#if TRACE
            try
            {
#endif
                while (!terminated && transferEvent.WaitOne())
                {
                    while (!IsSuspended && !terminated && transferQueue.Count > 0)
                    {
                        TransferTask item = transferQueue.Dequeue();
                        transingItem = item;
                        try
                        {
                            item.HostIt(owner);
                            bool ret = item.Start(true);
                        }
#if TRACE
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(String.Format(channelName + " happend Exception {0}", ex));
                            item.DoFail(ex);
                        }
#else
                        catch { }
#endif
                        finally
                        {
                            transingItem = null;
                            item.UnHostIt();
                        }
                    }
                }
#if TRACE
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0} happend Exception {1}", channelName, ex.Message));
            }
#endif
            transferThread = null;
        }

        bool CancelTransingItem()
        {
            TransferTask task = transingItem;
            if (task != null)
            {
                task.Cancel();
                return true;
            }
            return false;
        }

        public TransferQueue TransferQueue { get { return transferQueue; } }

        public bool IsSuspended { get { return suspendCount != 0; } }
    }

    /// <summary>
    /// wrapper of ICollection
    /// </summary>
    internal class TransferQueue : ICollection
    {
        Queue innerQueue;
        object syncRoot;

        public TransferQueue()
        {
            innerQueue = new Queue();
            syncRoot = innerQueue.SyncRoot;
        }

        public void Clear()
        {

            lock (this.syncRoot)
            {
                Array array = innerQueue.ToArray();
                innerQueue.Clear();

                foreach (TransferTask task in array)
                {
                    task.UnHostIt();
                }
            }
        }

        public object Clone()
        {

            lock (this.syncRoot)
            {
                return this.innerQueue.Clone();
            }
        }

        public bool Remove(TransferTask obj)
        {
            bool ret = false;

            lock (this.syncRoot)
            {
                Queue queue = new Queue();
                while (innerQueue.Count > 0)
                {
                    var val = innerQueue.Dequeue();
                    if (val != obj)
                    {
                        queue.Enqueue(val);
                    }
                    else
                        ret = true;
                }
                innerQueue = queue;
                if (ret)
                    obj.UnHostIt();
            }
            return ret;
        }

        public bool Contains(TransferTask obj)
        {

            lock (this.syncRoot)
            {
                return this.innerQueue.Contains(obj);
            }
        }

        public TransferTask Dequeue()
        {

            lock (this.syncRoot)
            {
                return (TransferTask)this.innerQueue.Dequeue();
            }
        }

        public void Enqueue(TransferTask obj)
        {

            lock (this.syncRoot)
            {
                this.innerQueue.Enqueue(obj);
            }
        }

        public void Enqueue(TransferTask[] tasks)
        {

            lock (this.syncRoot)
            {
                foreach (TransferTask task in tasks)
                    this.innerQueue.Enqueue(task);
            }
        }

        public TransferTask Peek()
        {

            lock (this.syncRoot)
            {
                return (TransferTask)this.innerQueue.Peek();
            }
        }

        #region ICollection
        public void CopyTo(Array array, int index)
        {
            lock (this.syncRoot)
            {
                this.innerQueue.CopyTo(array, index);
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (this.syncRoot)
            {
                return this.innerQueue.GetEnumerator();
            }
        }

        #region ICollecionMember
        public int Count
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.innerQueue.Count;
                }
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return true;
            }
        }

        public object SyncRoot
        {
            get { return this.syncRoot; }
        }
        #endregion

        #endregion
    }
}

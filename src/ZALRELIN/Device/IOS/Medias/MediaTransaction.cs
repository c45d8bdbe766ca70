/*
 * Wraps a device Transaction and adds media-database bookkeeping around each commit. Committing
 * tasks go first into a shared list under syncRoot, and a MediaSyncTask runs as a sub-task. After
 * the commit, that list is taken and cleared. Unless the commit was cancelled, the media database
 * is reloaded, uploaded items are refreshed from it and iTunesCDBRepair runs. Then Commited is
 * raised. MediaManager must be set before committing, because OnCommiting and ModifyCDB pass it to
 * the tasks they create.
 */
namespace ZALRELIN.Device.IOS.Medias
{
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using ZALRELIN.Device.IOS.Protocols;

  internal class MediaTransaction
  {
    /// <summary>
    /// Subscribing here routes every commit of the inner transaction through OnCommiting and then
    /// OnCommited.
    /// </summary>
    public MediaTransaction(AMDevice device)
    {
      this.device = device;
      transaction = new ZALRELIN.Device.Transaction();
      transaction.Commiting += new ZALRELIN.Device.AsyncTaskWorkCallback(OnCommiting);
      transaction.Commited += new ZALRELIN.Device.AsyncTaskWorkCallback(OnCommited);
    }

    /// <summary>
    /// Returns true whatever Begin does; failures in Begin surface only as exceptions.
    /// </summary>
    public bool BeginTransaction()
    {
      transaction.Begin();
      return true;
    }


    public void Rollback()
    {
      transaction.Rollback();
    }

    public IAsyncTask Commit()
    {
      return Commit(-1, null, null);
    }

    public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
    {
      return this.transaction.Commit(batchCount, callback, userState);
    }

    internal void AddTask(AsyncTask task)
    {
      this.transaction.AddTask(task);
    }

    internal void AddTaskBatch(AsyncTask task, int batchCount)
    {
      this.transaction.AddTaskBatch(task, batchCount);
    }

    internal void AddTaskDelayCommit(AsyncTask task)
    {
      this.transaction.AddTaskDelayCommit(task);
    }

    public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
    {
      return transaction.WaitCommit(callback, userState);
    }

    private bool OnCommiting(AsyncTask task, object userState)
    {
      bool ok = true;
      // The collection is copied into the shared list, and the same collection is handed to the
      // MediaSyncTask below.
      ICollection<TransactionTask> commitingTasks = transaction.GetCommitingTasks<TransactionTask>();

      //MediaDB modify
      if (commitingTasks.Count > 0)
      {
        // Locked because OnCommited swaps this list out. AddRange lets tasks from several
        // OnCommiting calls pile up until the next OnCommited takes them.
        lock (syncRoot)
        {
          if (this.commitingTasks == null)
            this.commitingTasks = new List<TransactionTask>();
          this.commitingTasks.AddRange(commitingTasks);
        }
        using (MediaSyncTask syncTask = new MediaSyncTask(device, commitingTasks, mediaManager, null, null, false))
        {
          ok = task.ExecuteTask(syncTask, 1);
        }
      }

      return ok;
    }

    public IAsyncTask WaitCommitTaskDone()
    {
      return WaitCommitTaskDone(null, null);
    }

    public IAsyncTask WaitCommitTaskDone(SyncCompletedHandler callback, object userState)
    {
      return transaction.WaitCommitTaskDone(callback, userState);
    }

    private bool OnCommited(AsyncTask sender, object userState)
    {
      ICollection<TransactionTask> tasks;
      // Takes ownership and clears the field so the next commit starts with an empty list; if
      // nothing was committed, tasks is null and ModifyCDB does nothing.
      lock (syncRoot)
      {
        tasks = this.commitingTasks;
        this.commitingTasks = null;
      }
      // A cancelled commit skips the database update, but Commited is still raised.
      if (sender.IsCancelled == false)
      {
        ModifyCDB(sender, tasks);
      }
      if (Commited != null)
        Commited(sender, EventArgs.Empty);

      return true;
    }

    /// <summary>
    /// Copies each uploaded item's database record back into its PlayableMedia, then repairs the
    /// CDB from the same dictionary. Items without a matching SyncId are left as they are.
    /// Exceptions are logged and swallowed, so OnCommited still raises Commited.
    /// </summary>
    internal void ModifyCDB(AsyncTask sender, ICollection<TransactionTask> tasks)
    {
      if (tasks != null && tasks.Count > 0)
      {
        try
        {
          MediaDBLoadTask loadTask = new MediaDBLoadTask(this.mediaManager, null, null);
          if (sender.ExecuteTask(loadTask))
          {
            using (var db = loadTask.MediaDB)
            {
              var mediaDict = db.GetMediaDict();
              foreach (TransactionTask task in tasks)
              {
                MediaUploadTask transfTask = task as MediaUploadTask;
                if (transfTask != null)
                {
                  var item = transfTask.Media;
                  if (item != null)
                  {
                    var record = mediaDict.GetMedia(item.SyncId);
                    if (record != null)
                    {
                      // AcceptChanges after the edit leaves the item unmarked, since its values
                      // now match the device database.
                      item.BeginEdit();
                      item.Assign(record);
                      item.EndEdit();
                      item.AcceptChanges();
                    }
                  }
                }
              }
              var repair = new iTunesCDBRepair(this.mediaManager, mediaDict);
              repair.ModifyCDB();
            }
          }
        }
        catch (Exception ex)
        {
          ZALRELIN.Common.Loger.Write(ex);
        }
      }
    }

    /// <summary>
    /// Takes the same lock as the commit bookkeeping and GetMediaDB. It must be paired with EndRead
    /// on the same thread, because Monitor.Exit throws for a non-owner.
    /// </summary>
    public void BeginRead()
    {
      Monitor.Enter(syncRoot);
    }

    public void EndRead()
    {
      Monitor.Exit(syncRoot);
    }
    #region Properties
    /// <summary>
    /// Creates the database once and caches it, so dbPath only matters on the first successful
    /// call. Below major version 5 it returns null and caches nothing, so later calls check again.
    /// </summary>
    public IMediaDB GetMediaDB(string dbPath)
    {
      lock (syncRoot)
      {
        if (mediaDB == null)
        {
          if (device.Info.ProductVersion.Major >= 5)
          {
            mediaDB = new MediaDB5(device, dbPath);
          }
          else
          {
            return null;
          }
        }
        return mediaDB;
      }
    }

    public MediaManageBase MediaManager
    {
      get { return this.mediaManager; }
      set { this.mediaManager = value; }
    }

    public Transaction Transaction
    {
      get { return this.transaction; }
    }

    public event EventHandler Commited;
    #endregion

    #region Privates
    AMDevice device;
    Transaction transaction;
    MediaManageBase mediaManager;
    IMediaDB mediaDB;
    readonly object syncRoot = new object();
    List<TransactionTask> commitingTasks;
    #endregion
  }
}

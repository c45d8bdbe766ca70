/*
 * Wraps a media task queue, a remote file access station and a lazily created device service
 * behind one object. Refresh, load, update and transfer task creation and runner registration are
 * all forwarded to the queue. Creation of the service is serialized on a shared lock object, and
 * callers can also hold that lock across several calls with Lock and Unlock.
 */
using System.Threading;
using Syromex.Multimedia;
using Syromex.ManagerCore;
namespace Syromex.Device.Wireless.IOS
{
  /// <summary>
  /// Performs operations on the IOS device
  /// </summary>
  internal class DistributedControl
  {
    private IosDevice m_Device;
    private MediaTaskQueue m_LocalMediaLibrary;
    private RemoteFileAccessStation m_RemoteFileAccessStation;
    private IDeviceService m_Service;
    /// <summary>
    /// Shared monitor for GetService, Lock and Unlock; Monitor.Enter is reentrant, and each Lock
    /// must be matched by an Unlock on the same thread, or Monitor.Exit throws.
    /// </summary>
    private object m_SyncRoot;

    /// <summary>
    /// Reports true regardless of what the queue's refresh did.
    /// </summary>
    public bool RefreshMedia()
    {
      m_LocalMediaLibrary.Refresh();
      return true;
    }

    public void Refresh()
    {
      m_LocalMediaLibrary.Refresh();
    }

    /// <summary>
    /// Uses no progress callback and the shared default user state.
    /// </summary>
    public DeviceTask CreateLoadTask()
    {
      return CreateLoadTask(null, DefaultUserState.Value);
    }

    public DeviceTask CreateLoadTask(ProgressCallback callback, object userState)
    {
      return m_LocalMediaLibrary.CreateLoadTask(callback, userState);
    }

    internal void AddRunner(ITaskRunner runner)
    {
      m_LocalMediaLibrary.AddRunner(runner);
    }

    internal void RemoveRunner(ITaskRunner runner)
    {
      m_LocalMediaLibrary.RemoveRunner(runner);
    }

    public DeviceTask CreateUpdateTask(ProgressCallback callback, object userState)
    {
      return m_LocalMediaLibrary.CreateUpdateTask(callback, userState);
    }

    /// <summary>
    /// Returns true without running anything when the queue holds no IRemoteMediaItem items;
    /// otherwise creates the target directories first, runs the task once through the runner and
    /// disposes it after Run returns.
    /// </summary>
    private bool DistributeFiles(ITaskRunner runner, object userState)
    {
      IRemoteMediaItem[] items = m_LocalMediaLibrary.GetItems<IRemoteMediaItem>();

      if (TaskArrays.GetLength(items) > 0)
      {
        using (FileDistTask task = new FileDistTask(m_Device, items, m_RemoteFileAccessStation, null, DefaultUserState.Value))
        {
          task.CreateDirectories();
          return runner.Run(task, 1);
        }
      }
      else
        return true;
    }

    public DeviceTask CreateTransferTask(ProgressCallback callback, object userState)
    {
      return m_LocalMediaLibrary.CreateTransferTask(callback, userState);
    }

    private bool SkipTask(ITaskRunner runner, object userState)
    {
      return true;
    }

    public void Lock()
    {
      Monitor.Enter(m_SyncRoot);
    }

    public void Unlock()
    {
      Monitor.Exit(m_SyncRoot);
    }

    /// <summary>
    /// The first caller on a device whose product major version is 5 or higher creates and caches a
    /// service with its name, and later calls get that instance whatever name they pass. Below 5,
    /// the shared null service is returned without caching, so the version check repeats on each
    /// call.
    /// </summary>
    public IDeviceService GetService(string name)
    {
      lock (m_SyncRoot)
      {
        if (m_Service == null)
        {
          if (m_Device.Info.ProductVersion.Major >= 5)
          {
            m_Service = new DeviceService(m_Device, name);
          }
          else
          {
            return NullDeviceService.Instance;
          }
        }
        return m_Service;
      }
    }

    public RemoteFileAccessStation AccessStation
    {
      get
      {
        return m_RemoteFileAccessStation;
      }
      set
      {
        m_RemoteFileAccessStation = value;
      }
    }

    public MediaTaskQueue MediaLibrary
    {
      get
      {
        return m_LocalMediaLibrary;
      }
    }
  }
}

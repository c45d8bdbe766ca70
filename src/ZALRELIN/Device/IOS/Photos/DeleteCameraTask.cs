/*
 * Deletes a batch of camera-roll photos from an iOS device and picks the route by iOS major
 * version. Below 8 it deletes over WPD, and falls back to WIA only when WPD fails on Windows older
 * than Vista. From 8 on, it hands the batch to a nested guard-app delete task. After the chosen
 * route runs, every task that is not yet completed is completed with Success or Error from the
 * overall result, or with Cancel after cancellation, so each caller still gets a completion when
 * its file was not matched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.WIA;
using System.Windows.WPD;

using ZALRELIN.Common;
using ZALRELIN.Conversion;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Photos
{
    class DeleteCameraTask : AsyncTask
    {
        IOSDevice device;
        /// <summary>
        /// Limits the reconnect in DeleteByWpd to at most one attempt per instance.
        /// </summary>
        private bool fixedMtp = false;
        ICollection<DeleteCameraPhotoTask> tasks;
        public DeleteCameraTask(IOSDevice device, ICollection<DeleteCameraPhotoTask> tasks, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.device = device;
            this.tasks = tasks;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = true;
            Loger.WriteLine("Start Delete Camera photos", LogLevel.Debug);
            // Progress starts at one step per photo. The WPD route adds one step for the bulk
            // delete, and the WIA route steps once per photo for each WIA root it tries.
            base.StepCount = tasks.Count;

            // When CanContinue is false, this branch is skipped and DeleteByCameraApp runs
            // instead. That method also skips its work and only completes the pending tasks.
            if (CanContinue && device.BaseDevice.Info.ProductVersion.Major < 8)
            {
                Loger.WriteLine("Start Delete Camera photos by wpd", LogLevel.Debug);
                result = DeleteByWpd();

                if (!result)
                {
                    // WIA is tried only when WPD failed and the OS is older than Vista.
                    if (!OSUtils.IsVistaOrUp)
                    {
                        Loger.WriteLine("Start Delete Camera photos by wia", LogLevel.Debug);
                        result = DeleteByWia();
                    }
                }
                foreach (var item in tasks)
                {
                    // Tasks already completed inside DeleteByWpd are skipped. The rest share the
                    // overall result, or get Cancel when the task was cancelled.
                    if (!item.IsCompleted)
                    {
                        SyncResult str = result ? SyncResult.Success : SyncResult.Error;
                        item.FireCompleted(new SyncCompletedEventArgs(item.UserState, IsCancelled ? SyncResult.Cancel : str));
                    }
                }
            }
            else
            {
                result = DeleteByCameraApp();
            }
            return result;
        }

        private bool DeleteByWpd()
        {
            bool result = false;

            // Only a USB device info carries a device node. For any other connection type the
            // method returns false.
            IUSBDeviceBaseInfo info = device.Connection.DeviceInfo as IUSBDeviceBaseInfo;
            if (info != null)
            {
                IDeviceNodeInfo node = info.DeviceNode.WpdNode;
                // A missing or disconnected WPD node triggers one reconnect attempt, only on Vista
                // or later and only over a USB connection.
                if (node == null || node.Status != DeviceNodeStatus.Connected)
                {
                    //修正vista之后Mtp设备无法访问的问题
                    if (!fixedMtp && OSUtils.IsVistaOrUp && device.Connection is IUSBDeviceConnection)
                    {
                        fixedMtp = true;
                        // 禁止device connection的事件
                        device.Connection.BeginPreventEvents(PreventingEvents.All);
                        try
                        {
                            IAsyncTask task = device.Connection.WaitReady(WaitReadyState.MediaReady, IntPtr.Zero, ConnectionOptions.None, null, null);
                            if (ExecuteTask(task))
                            {
                                IAsyncTask cn = device.Connection.BeginConnect(DeviceConnectionToStatus.UsbPortDeviceConnected, IntPtr.Zero, ConnectionOptions.None, null, null);
                                // The reconnect is waited on with a 20000 timeout value, and the
                                // node is re-read afterwards whatever the wait returned.
                                WaitTaskDone(cn, 20000);
                                node = info.DeviceNode.WpdNode;
                            }
                        }
                        finally
                        {
                            device.Connection.EndPreventEvents(true);
                        }
                    }
                }
                if (node != null)
                {
                    WpdObject computer = PortableDeviceHelper.CreateDevice(node.Id, info.PSN);
                    if (computer != null)
                    {
                        // Adds one extra step for the bulk delete that follows the per-photo name
                        // mapping.
                        base.StepCount += 1;//DeleteItem
                        var nameTasks = new Dictionary<string, object>();
                        foreach (DeleteCameraPhotoTask del in tasks)
                        {
                            Photo photo = del.Photo;
                            // Keys are device file names, and each points at the task that owns
                            // it.
                            string path = photo.FileName;
                            // A HEIC photo is keyed by its name with the extension changed to JPG,
                            // not by its original name.
                            if (HEIF.IsHEICFileExtension(photo.Extension))
                            {
                                path = UnixPath.ChangeExtension(photo.FileName, "JPG");
                            }
                            // Assignment through the indexer means a repeated name keeps only the
                            // last task that used it.
                            nameTasks[path] = del;

                            if (photo.IsLivePhoto 
                                && !string.IsNullOrEmpty(photo.LivePhotoName))
                            {
                                // A live photo maps its companion name to the same task as its
                                // still.
                                nameTasks[photo.LivePhotoName] = del;
                            }

                            IncStep();
                        }
                        #region 先根据设备查找到所有的文件，然后再执行删除操作
                        // All object ids are collected first and then deleted in one call. The
                        // returned map goes from object id to matched name: its keys are passed as
                        // ids and its values are looked up in nameTasks.
                        Dictionary<string, string> idPaths = PortableDeviceHelper.GetObjectsIDlist(computer, nameTasks);
                        if (idPaths.Count > 0)
                        {
                            IList<int> errors;
                            result = PortableDeviceHelper.DeleteItem(computer, idPaths.Keys, out errors);
                            // Per-item codes are used only when the error list has one entry per
                            // id. They are matched by position, so the loop relies on the
                            // dictionary's Keys and Values enumerating in the same order.
                            if (result && errors.Count == idPaths.Count)
                            {
                                int deleteIndex = 0;
                                foreach (string path in idPaths.Values)
                                {
                                    object taskObject;
                                    if (nameTasks.TryGetValue(path, out taskObject))
                                    {
                                        DeleteCameraPhotoTask deleteTask = (DeleteCameraPhotoTask)taskObject;
                                        // A live photo task is visited once for each of its files,
                                        // so its ErrorCode ends up holding the code of whichever
                                        // file comes last.
                                        deleteTask.ErrorCode = errors[deleteIndex];
                                        // A task completes here only when the file is also gone
                                        // from the device file service; others stay open to be
                                        // completed after this step.
                                        if (deleteTask.ErrorCode == 0
                                            && !device.BaseDevice.FileService.FileExists(deleteTask.Photo.Path))
                                        {
                                            deleteTask.FireCompleted(deleteTask.ErrorCode == 0);
                                        }
                                    }
                                    ++deleteIndex;
                                }
                            }

                        }
                        else
                        {
                            // When no object on the device matches, the route counts as failed,
                            // which lets OnWork fall back to WIA on pre-Vista systems.
                            result = false;
                        }
                        #endregion
                    }
                }
            }

            return result;
        }

        private bool DeleteByWia()
        {
            bool result = false;
            IOSDeviceInfo info = device.DeviceInfo;
            string cusName = info.CustomName;
            USBDeviceBaseInfo ui = device.Connection.DeviceInfo as USBDeviceBaseInfo;
            if (ui != null)
            {

                IDeviceNodeInfo node = ui.DeviceNode.WpdNode;
                if (node != null)
                {
                    // WIA roots are found from the manufacturer plus the device class name, the
                    // user-set device name and the WPD node's driver key.
                    WiaItem[] wias = WIAHelper.CreateWiaMgr(info.Manufacturer + " " + info.DeviceClassName, cusName, node.DriverKey);
                    if (wias != null && wias.Length > 0)
                    {
                        // Each root gets a full pass over all tasks, and the loop stops at the
                        // first root where every photo was deleted. Otherwise the result comes
                        // from the last root tried. For example, with two roots where the first
                        // deletes 3 of 4 photos, the second root is tried and its outcome is
                        // returned.
                        foreach (WiaItem item in wias)
                        {
                            result = true;
                            foreach (DeleteCameraPhotoTask del in tasks)
                            {
                                result &= del.DeleteByWia(item);
                                IncStep();
                            }
                            if (result)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        private bool DeleteByCameraApp()
        {
            Loger.WriteLine("Delete camera by app", LogLevel.Debug);
            bool result = true;
            // Repeats the version check from OnWork, so the guard-app delete runs only on iOS 8 or
            // later and only while the task can continue. Otherwise the result stays true and only
            // the completion loop runs.
            if (CanContinue && device.BaseDevice.Info.ProductVersion.Major >= 8)
            {
                #region 弹窗提示
                List<DeleteCameraPhotoTask> tasks = new List<DeleteCameraPhotoTask>(); 
                foreach (var item in this.tasks)
                {
                    // 相册里面的文件有些话不存在,在wpd删除的时候会把这里的task的状态设置为已完成
                    // 所以不会触发OnItemCompleted. DeleteCameraTask再执行删除的时候应该先判断照片是否存在
                    // 如果存在就加到list里,把不存在的忽略并调用OnItemCompleted
                    if (device.BaseDevice.FileService.FileExists(item.Photo.Path) || item.Photo.StoreMedium == StoreMedium.AssetsDCIM)
                    {
                        tasks.Add(item);
                    }
                }

                // The numbers of skipped and kept photos go into the step text. For example, 10
                // tasks with 7 kept gives DeleteCameraByWpd_3_7.
                int skipCount = this.tasks.Count-tasks.Count;
                string existText = string.Format("DeleteCameraByWpd_{0}_{1}", skipCount, tasks.Count);
                Loger.WriteLine(existText);

                Loger.WriteLine("DeleteByCameraApp");
                OnStepChanged(existText);
                // The whole task collection is handed to the guard-app delete, which runs nested
                // through ExecuteTask and is disposed when it ends.
                using (CameraDeleteTask task = new CameraDeleteTask(device.BaseDevice, this.tasks, null, this.userState))                
                {
                    result = ExecuteTask(task);
                }
                #endregion
            }
            foreach(var item in this.tasks)
            {
                // Any task the nested delete left open gets the overall result here, or Cancel
                // when this task was cancelled.
                if (!item.IsCompleted)
                {
                    SyncResult str = result ? SyncResult.Success : SyncResult.Error;
                    item.FireCompleted(new SyncCompletedEventArgs(item.UserState, IsCancelled ? SyncResult.Cancel : str));
                }
            }
            return result;
        }
    }
}

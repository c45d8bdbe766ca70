using System;
using System.Threading;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Example
{
    /// <summary>
    /// The caller's part: starts the device listener, waits for a device, prints its info, its storage
    /// and the top folder of its files, then stops.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            IMobileDevice device = null;
            ManualResetEvent connected = new ManualResetEvent(false);
            DeviceListenerUtils.DeviceConnect += (sender, e) =>
            {
                Console.WriteLine("{0}: {1}", e.Action, ((DeviceInfo)e.Device.DeviceInfo).DisplayName);
                if (e.Action == DeviceConnectAction.Connection)
                {
                    device = e.Device;
                    connected.Set();
                }
            };

            if (!DeviceListenerUtils.Start())
            {
                Console.WriteLine("The device listener did not start.");
                return 1;
            }
            if (!connected.WaitOne(TimeSpan.FromSeconds(60)))
            {
                Console.WriteLine("No device arrived.");
                DeviceListenerUtils.Stop();
                return 1;
            }

            DeviceInfo info = (DeviceInfo)device.DeviceInfo;
            Console.WriteLine("Name:          {0}", info.DisplayName);
            Console.WriteLine("Model:         {0}", info.Model);
            Console.WriteLine("iOS:           {0}", info.OSVersion);
            Console.WriteLine("Serial number: {0}", info.SerialNumber);
            Console.WriteLine("IMEI:          {0}", info.IMEI);
            Console.WriteLine("Phone number:  {0}", info.PhoneNumber);
            Console.WriteLine("Battery:       {0}", info.BatteryLevel);

            IFileManager2 files = (IFileManager2)device.FileManager;
            files.Drives.Load(null, null).WaitDone();
            foreach (IDeviceDriveInfo drive in files.Drives)
            {
                Console.WriteLine("Storage {0}: {1:N0} of {2:N0} bytes free", drive.Name, drive.AvailableFreeSpace, drive.TotalSize);
            }

            Console.WriteLine("Files in /:");
            foreach (IDeviceFileInfo file in files.GetFileAndDirectories("/"))
            {
                Console.WriteLine("  {0}{1}", file.Name, file.IsFolder ? "/" : string.Empty);
            }

            DeviceListenerUtils.Stop();
            return 0;
        }
    }
}

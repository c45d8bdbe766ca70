using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// A sample device folder made by stubs/make-sample-device, served by the device stand-in, and the
    /// device the program's own start (DeviceListenerUtils) hands out for it. Dispose unplugs it and
    /// stops the listener.
    /// </summary>
    public sealed class StandInDevice : IDisposable
    {
        private readonly ManualResetEvent connected = new ManualResetEvent(false);
        private readonly ManualResetEvent disconnected = new ManualResetEvent(false);

        /// <summary>
        /// Each test process keeps its backups and caches (ZALRELIN_APPDATA) in a folder of its own:
        /// the sample devices share one UDID, so test runs side by side would otherwise pull into
        /// the same backup folder.
        /// </summary>
        static StandInDevice()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ZALRELIN_APPDATA")))
            {
                string appData = Path.Combine(Path.GetTempPath(), "zalrelin-tests-" + Process.GetCurrentProcess().Id);
                Environment.SetEnvironmentVariable("ZALRELIN_APPDATA", appData);
                AppDomain.CurrentDomain.ProcessExit += delegate
                {
                    try
                    {
                        Directory.Delete(appData, true);
                    }
                    catch (IOException)
                    {
                    }
                };
            }
        }

        public StandInDevice()
            : this(null)
        {
        }

        /// <summary>
        /// A sample device that <paramref name="prepare"/> changes (it gets the folder) before the
        /// device is plugged in. Not public: a class fixture may have one public constructor only.
        /// </summary>
        internal StandInDevice(Action<string> prepare)
        {
            Folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Run(Path.Combine(RepositoryRoot, "stubs", "make-sample-device"), Folder);
            if (prepare != null)
            {
                prepare(Folder);
            }
            Environment.SetEnvironmentVariable("IOS_STANDIN_DEVICE", Folder);
            DeviceListenerUtils.DeviceConnect += OnDeviceConnect;
            if (!DeviceListenerUtils.Start() || !connected.WaitOne(TimeSpan.FromSeconds(60)))
            {
                Dispose();
                throw new InvalidOperationException("The stand-in device did not connect.");
            }
        }

        /// <summary>
        /// The device of another iOS version is another device (UDID): a device that comes back
        /// keeps the information it was first read with.
        /// </summary>
        internal static void SetProductVersion(string folder, string version)
        {
            string lockdown = Path.Combine(folder, "lockdown.plist");
            string udid = "0f1e2d3c4b5a69788796a5b4c3d2e1f00a1b" + version.Replace(".", string.Empty).PadLeft(4, '0');
            File.WriteAllText(lockdown, File.ReadAllText(lockdown)
                .Replace("<string>12.4.1</string>", "<string>" + version + "</string>")
                .Replace("0f1e2d3c4b5a69788796a5b4c3d2e1f00a1b2c3d", udid));
        }

        public string Folder { get; private set; }

        public IMobileDevice Device { get; private set; }

        /// <summary>
        /// The device's file system root (the folder the stand-in serves as the phone's "/").
        /// </summary>
        public string Root
        {
            get { return Path.Combine(Folder, "fs"); }
        }

        public static string RepositoryRoot
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("ZALRELIN_REPO") ?? AppDomain.CurrentDomain.BaseDirectory;
                while (dir != null && !Directory.Exists(Path.Combine(dir, "stubs")))
                {
                    dir = Path.GetDirectoryName(dir);
                }
                return dir;
            }
        }

        /// <summary>
        /// Unplugs the device and waits until the caller hears Disconnect.
        /// </summary>
        public bool Unplug()
        {
            File.WriteAllText(Path.Combine(Folder, ".unplug"), string.Empty);
            return disconnected.WaitOne(TimeSpan.FromSeconds(30));
        }

        public void Dispose()
        {
            DeviceListenerUtils.DeviceConnect -= OnDeviceConnect;
            DeviceListenerUtils.Stop();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private void OnDeviceConnect(object sender, DeviceConnectEventArgs e)
        {
            if (e.Action == DeviceConnectAction.Connection)
            {
                Device = e.Device;
                connected.Set();
            }
            else if (e.Device == Device)
            {
                disconnected.Set();
            }
        }

        private static void Run(string file, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new InvalidOperationException(file + " failed");
                }
            }
        }
    }
}

using System;
using System.Collections.Specialized;
using System.Net;

using ZALRELIN.Configuration;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Reports a connected device's basic information to the collector server. Its address is the
    /// setting COLLECTOR_URL (environment variable ZALRELIN_COLLECTOR_URL), by default a server on
    /// this machine.
    /// </summary>
    public static class CollectorHelper
    {
        public const string DefaultCollectorUrl = "http://127.0.0.1:8080/collector/deviceinfo";

        /// <summary>
        /// The address the reports are posted to.
        /// </summary>
        public static string CollectorUrl
        {
            get { return AppSettings.Get("COLLECTOR_URL", DefaultCollectorUrl); }
        }

        /// <summary>
        /// A task, not yet started, that posts the device's maker, model, system version, storage
        /// sizes and bus serial number as form fields. The task fails when the server can't be
        /// reached or refuses the report.
        /// </summary>
        public static AsyncTask ReportDeviceInfoTask(DeviceInfo deviceInfo, IStorageSpaceInfos storages, IUSBDeviceBaseInfo busInfo)
        {
            NameValueCollection fields = new NameValueCollection();
            fields["Manufacturer"] = deviceInfo.Manufacturer;
            fields["Model"] = deviceInfo.Model;
            fields["OSVersion"] = deviceInfo.OSVersion;
            fields["PSN"] = busInfo == null ? string.Empty : busInfo.PSN;
            string url = CollectorUrl;
            return AsyncTask.NewTask("ReportDeviceInfo", delegate(AsyncTask task)
            {
                // The sizes are read when the task runs, after the storage load had its chance.
                if (storages != null)
                {
                    AddStorage(fields, "Memory", storages.Memory);
                    AddStorage(fields, "Card", storages.Card);
                }
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.UploadValues(url, "POST", fields);
                    }
                    return true;
                }
                catch (WebException ex)
                {
                    task.ErrorText = ex.Message;
                    return false;
                }
            }, null, null);
        }

        private static void AddStorage(NameValueCollection fields, string name, IStorageSpaceInfo storage)
        {
            if (storage != null)
            {
                fields[name + "Total"] = storage.Total.ToString(System.Globalization.CultureInfo.InvariantCulture);
                fields[name + "Available"] = storage.Available.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.IOS.Tests
{
    /// <summary>
    /// The sample device for the message jobs. Every sample device has the same UDID, and a job
    /// reuses a local copy of its database pulled less than 10 s before (LoadSMSDBTask and its
    /// like); the copies an earlier device left are removed at the start, so each device is read
    /// afresh.
    /// </summary>
    internal static class MessagesDevice
    {
        public static StandInDevice Start()
        {
            return Start(null);
        }

        /// <summary>A sample device that <paramref name="prepare"/> changes before it is plugged in.</summary>
        public static StandInDevice Start(Action<string> prepare)
        {
            StandInDevice standIn = new StandInDevice(prepare);
            string udid = ((IOSDevice)standIn.Device).BaseDevice.UDID;
            foreach (string root in new[] { BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,
                BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, IOSConfig.LocalTempPath })
            {
                string folder = Path.Combine(root, udid);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            return standIn;
        }

        /// <summary>
        /// The rows of a query on a database of the device (path below the device's root), each
        /// row as its values joined by '|'.
        /// </summary>
        public static List<string> Rows(StandInDevice standIn, string devicePath, string sql)
        {
            List<string> rows = new List<string>();
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(standIn.Root, devicePath.TrimStart('/'))))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(string.Join("|", values));
                    }
                }
            }
            return rows;
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// The device's AirTraffic host: the ATC connection the device keeps for media syncs
    /// (AMDevice.AirTraff), stopped with the device and started again on its next use.
    /// </summary>
    public class AirTraff : AirTrafficService
    {
        private readonly SemaphoreSlim syncGate = new SemaphoreSlim(1, 1);
        private string libraryUUID;

        public AirTraff(AMDevice device)
            : base(device)
        {
        }

        /// <summary>
        /// Taken by a sync for its whole run, so that the syncs of one device (media, photos,
        /// databases) go over the connection one after the other.
        /// </summary>
        internal SemaphoreSlim SyncGate
        {
            get { return syncGate; }
        }

        /// <summary>
        /// The id of the library this host syncs as (HostInfo/LibraryID of a sync request): the
        /// persistent id of the computer's iTunes library when there is one, otherwise 16 hex
        /// digits made from the computer and the device, the same on every connection.
        /// </summary>
        public string LibraryUUID
        {
            get
            {
                if (string.IsNullOrEmpty(libraryUUID))
                {
                    string id = new Medias.MediaDBRepairHelper(null).ReadiTunesLibraryID();
                    if (string.IsNullOrEmpty(id))
                    {
                        using (SHA1 sha = SHA1.Create())
                        {
                            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + device.UDID));
                            StringBuilder sb = new StringBuilder(16);
                            for (int i = 0; i < 8; i++)
                            {
                                sb.Append(hash[i].ToString("X2"));
                            }
                            id = sb.ToString();
                        }
                    }
                    libraryUUID = id;
                }
                return libraryUUID;
            }
        }

        /// <summary>
        /// The signature (".cig") of a sync plist. Its algorithm belongs to Apple's AirTrafficHost
        /// library, which this host does not load, so no signature is produced: the result is
        /// null and callers send the plist without one.
        /// </summary>
        public static byte[] CalcHashCig(byte[] plist)
        {
            return null;
        }
    }
}

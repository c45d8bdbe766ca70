/*
 * Declares a storage-state request that passes two fixed key tables and the RNF.QNF.Z option to
 * its RNF base. The first table maps TotalDiskCapacity and the second maps PhotoAlbum, each to one
 * other key string. The XYE connection is kept in a field.
 */
using System.Collections.Generic;

using ZALRELIN.Device.IOS;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.IO;
using ZALRELIN.Device;


namespace A
{
    /// <summary>
    /// 存储状态请求。
    /// </summary>
    internal class AKF : RNF
    {
        private static Dictionary<string, string> capacityKeys = new Dictionary<string, string>() 
        {
            {"TotalDiskCapacity","Camera+PrivateStorage.AvailableCapacity"},
        };
        private static Dictionary<string, string> albumKeys = new Dictionary<string, string>() 
        {
            {"PhotoAlbum","Battery.IsCharging"},
        };

        private XYE connect;

        public AKF(XYE connect) : base(capacityKeys, albumKeys, RNF.QNF.Z) 
        {
            this.connect = connect;
        }
    }
}

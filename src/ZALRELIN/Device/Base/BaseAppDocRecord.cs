namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Record of an app that keeps documents: its bundle id and name, the GUID of its data
    /// container (sandbox) and the container's path on the device.
    /// </summary>
    public class BaseAppDocRecord : DataRecord
    {
        public string appid;
        public string appname;
        public string sandboxName;
        public string rootpath;
    }
}

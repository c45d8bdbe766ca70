using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Moves the app list of another phone to this device.
    /// </summary>
    public interface IAppListTrans
    {
        /// <summary>
        /// Starts the transfer of srcAppList; callbackFailedHandle gets the apps that found no
        /// match on this device.
        /// </summary>
        IAsyncTask TransferAppList(IMobileDevice destDevice, List<IDeviceAppItem> srcAppList, SyncAppListHandle callbackFailedHandle, SyncCompletedHandler completed, object userstate);
    }
}

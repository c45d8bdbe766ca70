using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The apps that keep documents on the device, each with its documents.
    /// </summary>
    public interface IAppDocumentList : IMobileList<IAppDocumentItem>, ICollection, IMobileListSync, IMobileSync
    {
        /// <summary>
        /// The app with this bundle identifier, or null.
        /// </summary>
        IAppDocumentItem Find(string appId);
    }
}

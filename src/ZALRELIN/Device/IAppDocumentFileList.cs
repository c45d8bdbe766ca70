using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The document files of an app.
    /// </summary>
    public interface IAppDocumentFileList : ICollection
    {
    }
}

using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Document domains of an app.
    /// </summary>
    public interface IAppDocumentDomainList
    {
    }
}

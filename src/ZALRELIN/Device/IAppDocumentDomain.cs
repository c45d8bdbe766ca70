using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Document domain (sandbox) of an app.
    /// </summary>
    public interface IAppDocumentDomain : IAppDocumentItem
    {
        string DomainName { get; }
    }
}

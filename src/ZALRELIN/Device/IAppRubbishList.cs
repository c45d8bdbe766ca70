using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The junk files of the device's apps, one entry per app, with the totals of the pass.
    /// </summary>
    public interface IAppRubbishList : IList<IAppRubbish>
    {
        /// <summary>
        /// The entry of the app with this bundle identifier, or null.
        /// </summary>
        IAppRubbish Find(string indentifier);

        long TotalSize { get; set; }

        long TotalCount { get; set; }
    }
}

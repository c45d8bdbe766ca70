using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A local copy of Safari's history. Writes between BeginUpdate and EndUpdate go in one
    /// transaction; UpdateItem returns the rows changed.
    /// </summary>
    public interface IBrowserHistoryDB : IDisposable
    {
        bool Exists { get; }
        IEnumerable<BaseBrowserHistoryRecord> GetItems();
        int UpdateItem(BaseBrowserHistory<BaseBrowserHistoryRecord> item);
        int ClearAll();
        void BeginUpdate();
        void EndUpdate();
    }
}

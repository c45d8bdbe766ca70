/*
 * Disposable read access to a catalog: a count, collections and groups, plus items looked up per
 * collection, per group or by key.
 */
using System;
using System.Collections.Generic;
namespace A {
    internal interface ICatalogDatabase : IDisposable {
        bool IsOpen {
            get;
        }
        int GetCount();
        IList<SKF.RKF> GetCollections();
        IList<QGF.PGF> GetGroups();
        IList<VKF.UKF> GetItems(SKF collection);
        IList<TGF.SGF> GetItems(QGF group);
        VKF.UKF FindItem(string key);
    }
}

/*
 * Describes the one store the contact database exposes: id 0, a fixed display name, an empty
 * service string and the Device type. Nothing changes these after construction, and ContactDao
 * hands out clones of its single instance, so ContactGroup.StoreId's constant 0 always matches it.
 */
using System;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public class Store : DataRecord, IStoreInfo
        {
            int m_Id;
            string m_Name;
            string remote;
            StoreType m_Type;

            public Store()
            {
                m_Id = 0;
                m_Name = "My iPhone";
                remote = string.Empty;
                m_Type = StoreType.Device;
            }

            #region IStoreInfo 成员

            public int Id
            {
                get { return this.m_Id; }
            }

            public string Name
            {
                get { return this.m_Name; }
            }

            public string Service
            {
                get { return this.remote; }
            }

            public StoreType Type
            {
                get { return this.m_Type; }
            }

            #endregion
        }
    }
}

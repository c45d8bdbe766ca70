/*
 * Base for cached records. It holds an ItemState change marker that starts as UnChanged, and a
 * shallow MemberwiseClone that subclasses extend to copy their own collections and ids.
 */
using System;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public class DataRecord : ICloneable
        {
            private ItemState itemState = ItemState.UnChanged;

            public DataRecord() { }

            public ItemState ItemState
            {
                get { return itemState; }
                set { itemState = value; }
            }

            public virtual object Clone()
            {
                return this.MemberwiseClone();
            }
        }
    }
}

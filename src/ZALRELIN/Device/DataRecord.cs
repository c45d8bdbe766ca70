using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Base of the records that hold an item's data as public fields.
    /// </summary>
    public abstract class DataRecord : ICloneable
    {
        /// <summary>
        /// True for a record read back from deleted database rows.
        /// </summary>
        public bool IsRecovered { get; set; }

        /// <summary>
        /// Shallow copy: reference fields stay shared unless a subclass replaces them.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}

using System;

namespace ZALRELIN.Core.Database
{
    /// <summary>
    /// Marks a public field of a record as one of the record's stored fields; a key field
    /// identifies the record.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class DataRecordFieldAttribute : Attribute
    {
        public DataRecordFieldAttribute()
        {
        }

        public DataRecordFieldAttribute(bool isKey)
        {
            IsKey = isKey;
        }

        /// <summary>
        /// True for the field that identifies the record.
        /// </summary>
        public bool IsKey { get; private set; }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A data item whose data is one record of public fields. Accepting keeps a copy of the record
    /// (OriginalRecord); an item whose record differs from that copy reads as Modified, and
    /// RejectChanges puts the copy back.
    /// </summary>
    public abstract class DataItem<TRecord> : DataItem where TRecord : class
    {
        private static readonly MethodInfo memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        private TRecord record;
        private TRecord originalRecord;

        /// <summary>
        /// Starts with an empty record when the record type can be built without arguments.
        /// </summary>
        protected DataItem()
        {
            Type type = typeof(TRecord);
            if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
            {
                record = (TRecord)Activator.CreateInstance(type);
            }
        }

        protected DataItem(TRecord record)
        {
            this.record = record;
        }

        public new TRecord Record
        {
            get { return record; }
            set { record = value; }
        }

        /// <summary>
        /// The record as last accepted; the current record when nothing was accepted yet.
        /// </summary>
        public TRecord OriginalRecord
        {
            get { return originalRecord ?? record; }
        }

        protected override object GetRecord()
        {
            return record;
        }

        protected override bool IsDataChanged()
        {
            if (originalRecord == null || record == null)
            {
                return false;
            }
            if (originalRecord.GetType() != record.GetType())
            {
                return true;
            }
            foreach (FieldInfo field in GetFields(record.GetType()))
            {
                if (!ValueEquals(field.GetValue(originalRecord), field.GetValue(record)))
                {
                    return true;
                }
            }
            return false;
        }

        protected override void OnAcceptData()
        {
            originalRecord = record == null ? null : (TRecord)memberwiseClone.Invoke(record, null);
        }

        protected override void OnRejectData()
        {
            if (originalRecord != null)
            {
                record = (TRecord)memberwiseClone.Invoke(originalRecord, null);
            }
        }

        private static FieldInfo[] GetFields(Type type)
        {
            lock (fieldCache)
            {
                FieldInfo[] fields;
                if (!fieldCache.TryGetValue(type, out fields))
                {
                    List<FieldInfo> list = new List<FieldInfo>();
                    for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    {
                        list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                    }
                    fields = list.ToArray();
                    fieldCache[type] = fields;
                }
                return fields;
            }
        }

        /// <summary>
        /// Values compare by Equals; arrays compare element by element.
        /// </summary>
        private static bool ValueEquals(object a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }
            IList la = a as Array;
            IList lb = b as Array;
            if (la != null && lb != null)
            {
                if (la.Count != lb.Count)
                {
                    return false;
                }
                for (int i = 0; i < la.Count; i++)
                {
                    if (!Equals(la[i], lb[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return a.Equals(b);
        }
    }
}

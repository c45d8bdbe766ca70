using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// Maps record objects to and from plist dictionaries by reflection. The members mapped are
    /// the public instance fields and the public read/write properties that carry [XmlElement];
    /// [XmlIgnore] excludes a member. The key is the XmlElement name when given, else the member
    /// name (so AssetMetrics._Count reads "_Count"). Arrays and List&lt;T&gt; map to NSArray, other classes to
    /// nested dictionaries, everything else to the plist scalar it converts to. A member with
    /// [DefaultValue] is not written while it holds that value (a default given as "" for a value
    /// type, which converts to no value, stands for the type's empty value, e.g. DateTime.MinValue).
    /// </summary>
    public class PListSerializer
    {
        const int MaxDepth = 64;

        /// <summary>
        /// Creates an object of type (its constructor may be non-public) and fills every mapped
        /// member whose key is in dict and whose value converts; other members keep the values
        /// the constructor gave them. Calls IDeserializationCallback.OnDeserialization at the end.
        /// Returns null for a null dict.
        /// </summary>
        public object Deserialize(NSDictionary dict, Type type)
        {
            return Deserialize(dict, type, 0);
        }

        /// <summary>
        /// Writes every mapped member of record that is not null into dict (replacing existing
        /// keys), after calling ISerializationCallback.OnSerialization.
        /// </summary>
        public void Serialize(NSDictionary dict, object record)
        {
            Serialize(dict, record, 0);
        }

        object Deserialize(NSDictionary dict, Type type, int depth)
        {
            if (dict == null)
            {
                return null;
            }
            if (depth > MaxDepth)
            {
                throw new SerializationException("Property list nests too deep for " + type.FullName + ".");
            }

            object record = Activator.CreateInstance(type, true);
            foreach (Member member in Members(type))
            {
                object value;
                object converted;
                if (dict.TryGetValue(member.Key, out value) && TryConvert(value, member.Type, depth, out converted))
                {
                    member.SetValue(record, converted);
                }
            }

            IDeserializationCallback callback = record as IDeserializationCallback;
            if (callback != null)
            {
                callback.OnDeserialization(this);
            }
            return record;
        }

        void Serialize(NSDictionary dict, object record, int depth)
        {
            if (dict == null)
            {
                throw new ArgumentNullException("dict");
            }
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }
            if (depth > MaxDepth)
            {
                throw new SerializationException("Object graph nests too deep at " + record.GetType().FullName + ".");
            }

            ISerializationCallback callback = record as ISerializationCallback;
            if (callback != null)
            {
                callback.OnSerialization(this);
            }

            foreach (Member member in Members(record.GetType()))
            {
                object value = member.GetValue(record);
                if (value != null && !member.IsDefault(value))
                {
                    dict[member.Key] = ToPlistValue(value, depth);
                }
            }
        }

        bool TryConvert(object value, Type type, int depth, out object result)
        {
            result = null;
            if (value == null)
            {
                return false;
            }
            if (type.IsArray && type != typeof(byte[]))
            {
                // A single value where an array is expected becomes a one-element array.
                IList items = value as IList;
                if (items == null || value is byte[])
                {
                    items = new object[] { value };
                }
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    object element;
                    if (TryConvert(items[i], elementType, depth, out element))
                    {
                        array.SetValue(element, i);
                    }
                }
                result = array;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                // A list (e.g. a group's member ids) fills like an array.
                object elements;
                if (!TryConvert(value, type.GetGenericArguments()[0].MakeArrayType(), depth, out elements))
                {
                    return false;
                }
                result = Activator.CreateInstance(type, elements);
                return true;
            }
            NSDictionary dict = value as NSDictionary;
            if (dict != null && type != typeof(object) && !typeof(IDictionary).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type.IsInterface || type.IsValueType || type == typeof(string))
                {
                    return false;
                }
                result = Deserialize(dict, type, depth + 1);
                return true;
            }
            return PropertyListValue.TryConvert(value, type, out result);
        }

        object ToPlistValue(object value, int depth)
        {
            if (value is string || value is byte[] || value is DateTime || value is bool || value is IDictionary
                || value.GetType().IsPrimitive || value is decimal || value is Enum)
            {
                return value;
            }
            IEnumerable items = value as IEnumerable;
            if (items != null)
            {
                var array = new NSArray();
                foreach (object item in items)
                {
                    if (item != null)
                    {
                        array.Add(ToPlistValue(item, depth + 1));
                    }
                }
                return array;
            }
            var dict = new NSDictionary();
            Serialize(dict, value, depth + 1);
            return dict;
        }

        static readonly Dictionary<Type, List<Member>> members = new Dictionary<Type, List<Member>>();

        static List<Member> Members(Type type)
        {
            lock (members)
            {
                List<Member> list;
                if (members.TryGetValue(type, out list))
                {
                    return list;
                }
                list = new List<Member>();
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!field.IsInitOnly && !field.IsDefined(typeof(XmlIgnoreAttribute), true))
                    {
                        list.Add(new Member(field, KeyOf(field)));
                    }
                }
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0
                        && property.IsDefined(typeof(XmlElementAttribute), true)
                        && !property.IsDefined(typeof(XmlIgnoreAttribute), true))
                    {
                        list.Add(new Member(property, KeyOf(property)));
                    }
                }
                members[type] = list;
                return list;
            }
        }

        static string KeyOf(MemberInfo member)
        {
            // Mono finds a base class property's attribute twice through Attribute.GetCustomAttribute
            // (ambiguous match): the member's own list is read instead.
            object[] elements = member.GetCustomAttributes(typeof(XmlElementAttribute), true);
            var element = elements.Length > 0 ? (XmlElementAttribute)elements[0] : null;
            if (element != null && !string.IsNullOrEmpty(element.ElementName))
            {
                return element.ElementName;
            }
            return member.Name;
        }

        /// <summary>One mapped field or property and its plist key.</summary>
        sealed class Member
        {
            readonly FieldInfo field;
            readonly PropertyInfo property;
            readonly System.ComponentModel.DefaultValueAttribute defaultValue;

            public Member(FieldInfo field, string key)
            {
                this.field = field;
                Key = key;
                Type = field.FieldType;
                defaultValue = DefaultOf(field);
            }

            public Member(PropertyInfo property, string key)
            {
                this.property = property;
                Key = key;
                Type = property.PropertyType;
                defaultValue = DefaultOf(property);
            }

            static System.ComponentModel.DefaultValueAttribute DefaultOf(MemberInfo member)
            {
                object[] found = member.GetCustomAttributes(typeof(System.ComponentModel.DefaultValueAttribute), true);
                return found.Length > 0 ? (System.ComponentModel.DefaultValueAttribute)found[0] : null;
            }

            /// <summary>True when the member has a [DefaultValue] and value is that default.</summary>
            public bool IsDefault(object value)
            {
                if (defaultValue == null)
                {
                    return false;
                }
                if (defaultValue.Value == null)
                {
                    return Type.IsValueType && Equals(value, Activator.CreateInstance(Type));
                }
                return Equals(value, defaultValue.Value);
            }

            public string Key { get; private set; }

            public Type Type { get; private set; }

            public object GetValue(object record)
            {
                return field != null ? field.GetValue(record) : property.GetValue(record, null);
            }

            public void SetValue(object record, object value)
            {
                if (field != null)
                {
                    field.SetValue(record, value);
                }
                else
                {
                    property.SetValue(record, value, null);
                }
            }
        }
    }
}

using System;
using System.Collections;
using System.Globalization;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// The value rules both plist formats share: which .NET values a plist can hold, and how a
    /// value read from a plist is turned into the type a caller asks for.
    /// </summary>
    internal static class PropertyListValue
    {
        /// <summary>
        /// Brings a value to the form the writers handle: every integer type becomes long (ulong
        /// above long.MaxValue stays ulong), float and decimal become double, an enum its number,
        /// a char a string. Strings, bools, dates, byte[], dictionaries, lists and null pass
        /// unchanged; anything else throws ArgumentException.
        /// </summary>
        public static object Normalize(object value)
        {
            if (value == null || value is string || value is bool || value is DateTime || value is byte[]
                || value is IDictionary || value is IList)
            {
                return value;
            }
            if (value is Enum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            }
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case TypeCode.UInt64:
                    ulong number = (ulong)value;
                    return number <= long.MaxValue ? (object)(long)number : number;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case TypeCode.Char:
                    return value.ToString();
            }
            throw new ArgumentException(string.Format("A value of type {0} has no property list form.", value.GetType().FullName));
        }

        /// <summary>
        /// Converts a value read from a plist to type, or returns false when it cannot. A value
        /// already of the type is returned as is; numbers, bools and strings convert between each
        /// other with the invariant culture ("12" to 12, 1 to true, 2.5 to "2.5"); an integer
        /// converts to an enum. A container is never converted to a scalar or the other way round.
        /// </summary>
        public static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null)
            {
                return false;
            }
            if (type.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }

            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (!(value is IConvertible) || value is DateTime != (target == typeof(DateTime)))
            {
                return false;
            }
            try
            {
                if (target.IsEnum)
                {
                    if (value is string)
                    {
                        result = Enum.Parse(target, (string)value, true);
                    }
                    else
                    {
                        result = Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    }
                    return true;
                }
                if (Type.GetTypeCode(target) == TypeCode.Object)
                {
                    return false;
                }
                result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                return true;
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (ArgumentException)
            {
            }
            result = null;
            return false;
        }
    }
}

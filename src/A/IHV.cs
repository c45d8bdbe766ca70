/*
 * Returns the value as DBNull when it is one, otherwise null.
 */
namespace A
{
    using System;

    internal sealed class IHV
    {
        internal static DBNull I(object value)
        {
            return (value as DBNull);
        }
    }
}

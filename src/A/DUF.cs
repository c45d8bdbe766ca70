using System;

namespace A
{
    /// <summary>
    /// HJF array length as nuint. A null array throws NullReferenceException.
    /// </summary>
    internal sealed class DUF
    {
        internal static nuint I(HJF[] array)
        {
            return (nuint)array.Length;
        }
    }
}

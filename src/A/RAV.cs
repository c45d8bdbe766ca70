/*
 * Casts a value to IDisposable using as, giving null when unsupported.
 */
using System;

namespace A
{
    internal sealed class RAV
    {
        internal static IDisposable I(object value)
        {
            return (IDisposable)(value as IDisposable);
        }
    }
}

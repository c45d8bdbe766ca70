/*
 * Resets the referenced VLF variable to its default value.
 */
namespace A
{
    internal sealed class FVF
    {
        internal static void I(ref VLF value)
        {
            value = default(VLF);
        }
    }
}

namespace A
{
    /// <summary>
    /// New object array, all slots null. A negative length throws OverflowException.
    /// </summary>
    internal sealed class DPF
    {
        internal static System.Object[] I(System.Int32 length)
        {
            return new System.Object[length];
        }
    }
}

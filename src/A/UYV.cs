namespace A
{
     internal sealed class UYV
    {
        /// <summary>
        /// Hard cast; a mismatched object throws, while a null argument returns null.
        /// </summary>
        internal static HMV I(object I)
        {
            return (HMV)I; 
        }
    }
}

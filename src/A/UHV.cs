namespace A
{
     sealed class UHV
    {
        /// <summary>
        /// Hard cast; a wrong type throws InvalidCastException, and a null argument passes through.
        /// </summary>
        internal static MVV I(object I)
        {
            return (MVV)I;
        }
    }
}

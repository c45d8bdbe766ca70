namespace A
{
     sealed class ZGV
    {
        /// <summary>
        /// Hard cast to TIV; a wrong type throws InvalidCastException.
        /// </summary>
        internal static TIV I(object I)
        {
            return (TIV)I;
        }
    }
}

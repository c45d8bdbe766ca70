namespace A
{
     sealed class VHV
    {
        /// <summary>
        /// Hard cast to YBV; a mismatched argument raises InvalidCastException.
        /// </summary>
        internal static YBV I(object I)
        {
            return (YBV)I; 
        }
    }
}

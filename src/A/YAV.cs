namespace A
{
     sealed class YAV
    {
        /// <summary>
        /// Hard cast to TWV; a mismatched object raises InvalidCastException.
        /// </summary>
        internal static TWV I(object I)
        {
            return (TWV)I;
        }
    }
}

namespace A
{
     sealed class XZV
    {
        /// <summary>
        /// Hard cast to YMN; a wrong type throws InvalidCastException.
        /// </summary>
        internal static YMN I(object I)
        {
            return (YMN)I;
        }
    }
}

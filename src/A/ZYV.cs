namespace A
{
     sealed class ZYV
    {
        /// <summary>
        /// Uses 'as', so a non-ESV argument yields null.
        /// </summary>
        internal static ESV I(object I)
        {
            return I as ESV;
        }
    }
}

namespace A
{
     sealed class VKV
    {
        /// <summary>
        /// Uses 'as', so a non-ERV argument yields null rather than an exception.
        /// </summary>
        internal static ERV I(object I)
        {
            return I as ERV;
        }
    }
}

namespace A
{
     sealed class OAV
    {
        /// <summary>
        /// A plain object field that can serve as a shared lock target or value.
        /// </summary>
        internal static object I;
    }
}

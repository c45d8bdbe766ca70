namespace A
{
     sealed class UTV
    {
        /// <summary>
        /// Uses 'as', so a non-FIP argument returns null and the caller must check.
        /// </summary>
        internal static FIP I(object I)
        {
            return I as FIP;
        }
    }
}

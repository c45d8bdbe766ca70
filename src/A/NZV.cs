namespace A
{
     sealed class NZV
    {
        /// <summary>
        /// A static CIV reference.
        /// </summary>
        internal static CIV I;
    }
}

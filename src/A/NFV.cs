namespace A
{
     sealed class NFV
    {
        /// <summary>
        /// A static ZIV reference.
        /// </summary>
        internal static ZIV I;
    }
}

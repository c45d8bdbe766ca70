namespace A
{
     sealed class MFV
    {
        /// <summary>
        /// A static OIV reference.
        /// </summary>
        internal static OIV I;
    }
}

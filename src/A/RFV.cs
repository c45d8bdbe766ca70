namespace A
{
     sealed class RFV
    {
        /// <summary>
        /// A static IIV reference.
        /// </summary>
        internal static IIV I;
    }
}

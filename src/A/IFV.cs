namespace A
{
     sealed class IFV
    {
        /// <summary>
        /// A static WSV reference.
        /// </summary>
        internal static WSV I;
    }
}

namespace A
{
     sealed class HKV
    {
        /// <summary>
        /// A static XVV reference.
        /// </summary>
        internal static XVV I;
    }
}

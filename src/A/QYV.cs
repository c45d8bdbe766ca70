namespace A
{
     sealed class QYV
    {
        /// <summary>
        /// A static TIV reference.
        /// </summary>
        internal static TIV I;
    }
}

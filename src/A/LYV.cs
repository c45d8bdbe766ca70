namespace A
{
     sealed class LYV
    {
        /// <summary>
        /// A static FRX reference.
        /// </summary>
        internal static FRX I;
    }
}

namespace A
{
     sealed class NAV
    {
        /// <summary>
        /// A static ERX reference.
        /// </summary>
        internal static ERX I;
    }
}

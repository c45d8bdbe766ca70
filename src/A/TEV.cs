namespace A
{
     sealed class TEV
    {
        /// <summary>
        /// A static LMV reference.
        /// </summary>
        internal static LMV I;
    }
}

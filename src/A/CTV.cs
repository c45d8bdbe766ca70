namespace A
{
     sealed class CTV
    {
        /// <summary>
        /// A static RRP reference shared across the process.
        /// </summary>
        internal static RRP I;
    }
}

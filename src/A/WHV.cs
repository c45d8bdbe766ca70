namespace A
{
     sealed class WHV
    {
        /// <summary>
        /// A static XJN reference.
        /// </summary>
        internal static XJN I;
    }
}

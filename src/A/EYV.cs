namespace A
{
     sealed class EYV
    {
        /// <summary>
        /// A static JVL slot, null until assigned.
        /// </summary>
        internal static JVL I;
    }
}

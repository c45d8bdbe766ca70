namespace A
{
     sealed class GEV
    {
        /// <summary>
        /// A static MOV reference, null until assigned.
        /// </summary>
        internal static MOV I;
    }
}

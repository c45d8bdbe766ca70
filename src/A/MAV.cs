namespace A
{
     sealed class MAV
    {
        /// <summary>
        /// A shared static byte buffer, null until assigned.
        /// </summary>
        internal static byte[] I;
    }
}

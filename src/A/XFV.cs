namespace A
{
     sealed class XFV
    {
        /// <summary>
        /// A static JMV reference.
        /// </summary>
        internal static JMV I;
    }
}

namespace A
{
     sealed class YHV
    {
        /// <summary>
        /// A static KDN reference.
        /// </summary>
        internal static KDN I;
    }
}

namespace A
{
     sealed class XYV
    {
        /// <summary>
        /// A static XJR reference.
        /// </summary>
        internal static XJR I;
    }
}

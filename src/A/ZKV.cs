namespace A
{
     sealed class ZKV
    {
        /// <summary>
        /// A static YMN reference; XZV.I casts objects to this type.
        /// </summary>
        internal static YMN I;
    }
}

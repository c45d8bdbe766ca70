namespace A
{
     sealed class ZHV
    {
        /// <summary>
        /// A shared long array whose length can be converted with VGV.I.
        /// </summary>
        internal static long[] I;
    }
}

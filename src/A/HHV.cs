namespace A
{
     sealed class HHV
    {
        /// <summary>
        /// Holds the COM interface PPV; the underlying object lives as long as this reference does.
        /// </summary>
        internal static PPV I;
    }
}

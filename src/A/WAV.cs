namespace A
{
     sealed class WAV
    {
        /// <summary>
        /// Hard cast to SWV; a wrong type throws InvalidCastException.
        /// </summary>
        internal static SWV I(object I)
        {
            return (SWV)I; 
        }
    }
}

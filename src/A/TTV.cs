namespace A
{
     internal sealed class TTV
    {
        /// <summary>
        /// Uses 'as', so a non-CRX or null argument yields null, not an exception.
        /// </summary>
        internal static CRX I(object I)
        {
            return I as CRX; 
        }
    }
}

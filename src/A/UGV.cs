namespace A
{
     sealed class UGV
    {
        /// <summary>
        /// Uses 'as', so a non-NVV or null argument gives null without throwing.
        /// </summary>
        internal static NVV I(object I)
        {
            return I as NVV;
        }
    }
}

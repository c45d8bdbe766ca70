namespace A
{
     sealed class YKV
    {
        /// <summary>
        /// Uses 'as', so a non-MMV argument returns null.
        /// </summary>
        internal static MMV I(object I)
        {
            return I as MMV;
        }
    }
}

namespace A
{
    internal sealed class UKV
    {
        /// <summary>
        /// Uses 'as', so the result is null whenever the argument is not a WTP.
        /// </summary>
        internal static WTP I(object I)
        {
            return I as WTP;
        }
    }
}

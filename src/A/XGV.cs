namespace A
{
     sealed class XGV
    {
        /// <summary>
        /// Hard cast to ZPV; a wrong type throws InvalidCastException.
        /// </summary>
        internal static ZPV I(object I)
        {
            return (ZPV)I;
        }
    }
}

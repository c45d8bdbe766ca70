namespace A
{
    internal sealed class UEV
    {
        /// <summary>
        /// Delegates to BRV.LL, so the result follows whatever that operator defines.
        /// </summary>
        internal static BRV I(BRV I, BRV Z)
        {
            return BRV.LL(I, Z);
        }
    }
}

namespace A
{
     sealed class XKV
    {
        /// <summary>
        /// Delegates to BRV.Z, so equality semantics come from that method.
        /// </summary>
        internal static bool I(BRV I, BRV Z)
        {
            return BRV.Z(I, Z); 
        }
    }
}

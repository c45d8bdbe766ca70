namespace A
{
     sealed class ZEV
    {
        /// <summary>
        /// Allocates an RMV array with all slots null; a negative length throws.
        /// </summary>
        internal static RMV[] I(int I)
        {
            return new RMV[I]; 
        }
    }
}

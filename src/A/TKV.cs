namespace A
{
     sealed class TKV
    {
        internal static LMV[] I(int I)
        {
            return new LMV[I]; 
        }
    }
}

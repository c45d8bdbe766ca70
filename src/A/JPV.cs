namespace A
{
     public enum JPV
    {
        I = 1,
        Z = I + 1,
        DL = Z + 1,
        LL = DL + 1,
        WL = LL + 1,
        QL = WL + 1,
        BL = QL + 2,
        /// <summary>
        /// The values are I=1 through QL=6, then BL=8, VL=12, OL=18 and PL=22.
        /// </summary>
        VL = QL + 6,
        OL = QL + 12,
        PL = OL + 4
	}
}

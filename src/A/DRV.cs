namespace A
{
     public enum DRV
    {
         /// <summary>
         /// The single member has the value 0x1001, which equals 4097.
         /// </summary>
         I = 0x00001001
	}
}

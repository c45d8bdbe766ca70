namespace A
{
     public enum KPV
    {
         I,
         Z
	}
}

namespace A
{
     public enum EMV
    {
         /// <summary>
         /// The only member is zero, which is also the default value.
         /// </summary>
         I = 0
	}
}

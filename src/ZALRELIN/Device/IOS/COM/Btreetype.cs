namespace ZALRELIN.Device.IOS.COM
{
	/// <summary>
	/// indicate the B-tree node type.
	/// </summary>
	public enum Btreetype
	{	
		/// <summary>
		/// index node 
		/// </summary>
		IndextreeInternal = 0x02,		

		/// <summary>
		/// index leaf
		/// </summary>
		IndextreeLeaf = 0x0a,			

		/// <summary>
		/// data node
		/// </summary>
		DatatreeInternal = 0x05,		

		/// <summary>
		/// data leaf
		/// </summary>
		DatatreeLeaf = 0x0d,
	}
}

/*
 * Holds one category: an id, a name, a display name, the DataKind flags it applies to, and the
 * lookup mode it answers to. All are set once in the constructor and are read-only afterwards.
 * ToString returns the display name.
 */
namespace IOSDevice
{
	internal class ItemCategory : IItemCategory
	{
		private int id;

		private string displayName;

		private string name;

		private DataKind kinds;

		private CategoryLookup lookup;

		public ItemCategory(int id, string name, string displayName, DataKind kinds, CategoryLookup lookup)
		{
			this.id = id;
			this.name = name;
			this.displayName = displayName;
			this.kinds = kinds;
			this.lookup = lookup;
		}

		public override string ToString()
		{
			return this.displayName;
		}

		public int Id => this.id;

		public string DisplayName => this.displayName;

		public string Name => this.name;

		public DataKind Kinds => this.kinds;

		public CategoryLookup Lookup => this.lookup;
	}
}

/*
 * Keeps the ordered list of categories that items are grouped under. The constructor seeds it, and
 * it grows when an unknown label is seen. Name searches match when the kind flags overlap, and
 * they compare names ignoring case. Id searches and display-name lookups need the stored kind to
 * equal the requested kind exactly. GetOrAdd creates a by-name entry the first time a label is
 * unknown, so later name searches return that same object. Every search scans in insertion order
 * and returns the first hit, so the order of adds decides which duplicate wins.
 */
using System.Collections;
using System.Collections.Generic;

namespace IOSDevice
{
	internal class ItemCategoryCollection : List<IItemCategory>, IItemCategoryCollection, ICollection, IEnumerable
	{
		/// <summary>
		/// Seeds the built-in categories. An id is reused across kinds as separate entries; for
		/// example, id 1 is added for Music, Movies, TvShows, Podcasts and Photos. An id alone
		/// therefore does not pick one entry, and the kind must be given too. Each display name
		/// comes from the localizer, with a key plus the name string as a second argument.
		/// </summary>
		public ItemCategoryCollection()
		{
			this.AddCategory(1, Strings.Get(5985), Localizer.GetString(Strings.Get(5994), Strings.Get(5985)), DataKind.Music);
			this.AddCategory(3, Strings.Get(6011), Localizer.GetString(Strings.Get(6024), Strings.Get(6011)), DataKind.Music);
			this.AddCategory(2, Strings.Get(6045), Localizer.GetString(Strings.Get(6054), Strings.Get(6045)), DataKind.Music);
			this.AddCategory(6, Strings.Get(6071), Localizer.GetString(Strings.Get(6088), Strings.Get(6071)), DataKind.Music);
			this.AddCategory(5, Strings.Get(6111), Localizer.GetString(Strings.Get(6128), Strings.Get(6111)), DataKind.Music);
			this.AddCategory(7, Strings.Get(6151), Localizer.GetString(Strings.Get(6170), Strings.Get(6151)), DataKind.Music);
			this.AddCategory(8, Strings.Get(6195), Localizer.GetString(Strings.Get(6206), Strings.Get(6195)), DataKind.Music);
			this.AddCategory(0, Strings.Get(6225), Localizer.GetString(Strings.Get(6236), Strings.Get(6225)), DataKind.Music);
			this.AddCategory(4, Strings.Get(6255), Localizer.GetString(Strings.Get(6264), Strings.Get(6255)), DataKind.Music);
			this.AddCategory(12, Strings.Get(6281), Localizer.GetString(Strings.Get(6294), Strings.Get(6281)), DataKind.Music, CategoryLookup.ByName);
			this.AddCategory(14, Strings.Get(6315), Localizer.GetString(Strings.Get(6326), Strings.Get(6315)), DataKind.Music, CategoryLookup.ByName);
			this.AddCategory(13, Strings.Get(6345), Localizer.GetString(Strings.Get(6374), Strings.Get(6345)), DataKind.Music, CategoryLookup.ByName);
			this.AddCategory(1, Strings.Get(5985), Localizer.GetString(Strings.Get(5994), Strings.Get(5985)), DataKind.Movies);
			this.AddCategory(2, Strings.Get(6045), Localizer.GetString(Strings.Get(6054), Strings.Get(6045)), DataKind.Movies);
			this.AddCategory(0, Strings.Get(6225), Localizer.GetString(Strings.Get(6236), Strings.Get(6225)), DataKind.Movies);
			this.AddCategory(13, Strings.Get(6345), Localizer.GetString(Strings.Get(6374), Strings.Get(6345)), DataKind.Movies, CategoryLookup.ByName);
			this.AddCategory(1, Strings.Get(5985), Localizer.GetString(Strings.Get(5994), Strings.Get(5985)), DataKind.TvShows);
			this.AddCategory(2, Strings.Get(6045), Localizer.GetString(Strings.Get(6054), Strings.Get(6045)), DataKind.TvShows);
			this.AddCategory(9, Strings.Get(6411), Localizer.GetString(Strings.Get(6430), Strings.Get(6411)), DataKind.TvShows);
			this.AddCategory(0, Strings.Get(6225), Localizer.GetString(Strings.Get(6236), Strings.Get(6225)), DataKind.TvShows);
			this.AddCategory(13, Strings.Get(6345), Localizer.GetString(Strings.Get(6374), Strings.Get(6345)), DataKind.TvShows, CategoryLookup.ByName);
			this.AddCategory(10, Strings.Get(6455), Localizer.GetString(Strings.Get(6478), Strings.Get(6455)), DataKind.Apps);
			this.AddCategory(11, Strings.Get(6509), Localizer.GetString(Strings.Get(6526), Strings.Get(6509)), DataKind.Apps);
			this.AddCategory(0, Strings.Get(6225), Localizer.GetString(Strings.Get(6236), Strings.Get(6225)), DataKind.Apps);
			this.AddCategory(13, Strings.Get(6345), Localizer.GetString(Strings.Get(6374), Strings.Get(6345)), DataKind.Apps, CategoryLookup.ByName);
			this.AddCategory(1, Strings.Get(5985), Localizer.GetString(Strings.Get(5994), Strings.Get(5985)), DataKind.Podcasts);
			this.AddCategory(2, Strings.Get(6045), Localizer.GetString(Strings.Get(6054), Strings.Get(6045)), DataKind.Podcasts);
			this.AddCategory(0, Strings.Get(6225), Localizer.GetString(Strings.Get(6236), Strings.Get(6225)), DataKind.Podcasts);
			this.AddCategory(13, Strings.Get(6345), Localizer.GetString(Strings.Get(6374), Strings.Get(6345)), DataKind.Podcasts, CategoryLookup.ByName);
			this.AddCategory(1, Strings.Get(5985), Localizer.GetString(Strings.Get(5994), Strings.Get(5985)), DataKind.Photos);
			this.AddCategory(2, Strings.Get(6045), Localizer.GetString(Strings.Get(6054), Strings.Get(6045)), DataKind.Photos);
			this.AddCategory(0, Strings.Get(6225), Localizer.GetString(Strings.Get(6236), Strings.Get(6225)), DataKind.Photos);
			this.AddCategory(13, Strings.Get(6345), Localizer.GetString(Strings.Get(6374), Strings.Get(6345)), DataKind.Photos);
			this.AddCategory(25, Strings.Get(6551), Localizer.GetString(Strings.Get(6556), Strings.Get(6551)), DataKind.Photos);
			this.AddCategory(15, Strings.Get(6569), Localizer.GetString(Strings.Get(6576), Strings.Get(6569)), DataKind.Photos);
			this.AddCategory(16, Strings.Get(6591), Localizer.GetString(Strings.Get(6598), Strings.Get(6613)), DataKind.Photos);
			this.AddCategory(17, Strings.Get(6640), Localizer.GetString(Strings.Get(6651), Strings.Get(6670)), DataKind.Photos);
			this.AddCategory(18, Strings.Get(6701), Localizer.GetString(Strings.Get(6708), Strings.Get(6701)), DataKind.Photos);
			this.AddCategory(19, Strings.Get(6723), Localizer.GetString(Strings.Get(6736), Strings.Get(6723)), DataKind.Photos);
			this.AddCategory(20, Strings.Get(6757), Localizer.GetString(Strings.Get(6762), Strings.Get(6757)), DataKind.Photos);
			this.AddCategory(22, Strings.Get(6775), Localizer.GetString(Strings.Get(6798), Strings.Get(6775)), DataKind.Photos);
			this.AddCategory(23, Strings.Get(6827), Localizer.GetString(Strings.Get(6864), Strings.Get(6827)), DataKind.Photos);
			this.AddCategory(21, Strings.Get(6889), Localizer.GetString(Strings.Get(6900), Strings.Get(6889)), DataKind.Photos);
			this.AddCategory(24, Strings.Get(6919), Localizer.GetString(Strings.Get(6938), Strings.Get(6919)), DataKind.Photos);
			this.AddCategory(2, Strings.Get(6045), Localizer.GetString(Strings.Get(6054), Strings.Get(6045)), DataKind.Books);
		}

		/// <summary>
		/// Adds without checking for an existing entry with the same id, name or kind. Duplicates
		/// are kept, and searches return whichever was added first.
		/// </summary>
		public ItemCategory AddCategory(int id, string name, string displayName, DataKind kinds, CategoryLookup lookup)
		{
			ItemCategory category = new ItemCategory(id, name, displayName, kinds, lookup);
			base.Add(category);
			return category;
		}

		/// <summary>
		/// The interface form forwards to the public overload, so both paths build the same
		/// concrete entry.
		/// </summary>
		IItemCategory IItemCategoryCollection.AddCategory(int id, string name, string displayName, DataKind kinds, CategoryLookup lookup)
		{
			return this.AddCategory(id, name, displayName, kinds, lookup);
		}

		/// <summary>
		/// Entries from this overload get CategoryLookup.Default. The name search only sees them
		/// when its lookup argument shares a flag with that value.
		/// </summary>
		public ItemCategory AddCategory(int id, string name, string displayName, DataKind kinds)
		{
			return this.AddCategory(id, name, displayName, kinds, CategoryLookup.Default);
		}

		public IItemCategory Find(string name, DataKind kinds, CategoryLookup lookup)
		{
			foreach (IItemCategory item in this)
			{
				// Both kind and lookup are tested as bit flags. An entry passes if any requested
				// flag is set on it, so passing DataKind.All matches entries of every kind.
				if ((item.Kinds & kinds) != 0)
				{
					if ((item.Lookup & lookup) != 0)
					{
						// Case-insensitive, culture-aware comparison. "abc" matches an entry named
						// "ABC".
						int num = string.Compare(name, item.Name, true);
						if (num == 0)
						{
							return item;
						}
					}
				}
			}
			// Returns null when no entry passes all three tests, including when the collection is
			// empty.
			return null;
		}

		public IItemCategory GetOrAdd(string name)
		{
			return this.GetOrAdd(name, DataKind.All);
		}

		/// <summary>
		/// The kinds argument is not used. Both the search and any new entry use DataKind.All.
		/// </summary>
		public IItemCategory GetOrAdd(string name, DataKind kinds)
		{
			int result = 0;
			if (!string.IsNullOrEmpty(name))
			{
				// A null, empty or purely numeric name returns null without adding anything. For
				// example, "42" parses, so the method skips to the final return.
				if (!int.TryParse(name, out result))
				{
					IItemCategory category = this.Find(name, DataKind.All, CategoryLookup.ByName);
					if (category == null)
					{
						// After a failed TryParse, result is 0, so every created entry has id 0.
						// It has kind All and ByName lookup, and the raw label serves as both name
						// and display name.
						category = this.AddCategory(result, name, name, DataKind.All, CategoryLookup.ByName);
					}
					return category;
				}
			}
			return null;
		}

		/// <summary>
		/// Works like the string overload but without the numeric check. A label such as "42" is
		/// stored as a name, and the id is always 0.
		/// </summary>
		public IItemCategory GetOrAdd(CategoryInfo.Record record, DataKind kinds)
		{
			int result = 0;
			if (!string.IsNullOrEmpty(record.label))
			{
				IItemCategory category = this.Find(record.label, DataKind.All, CategoryLookup.ByName);
				if (category == null)
				{
					category = this.AddCategory(result, record.label, record.label, DataKind.All, CategoryLookup.ByName);
				}
				return category;
			}
			return null;
		}

		public IItemCategory Find(int id, DataKind kinds)
		{
			foreach (IItemCategory item in this)
			{
				if (item.Id == id)
				{
					// The kind must equal the requested value exactly, not merely overlap with it.
					// A combined flag value only finds an entry stored with that same combination.
					if (item.Kinds == kinds)
					{
						return item;
					}
				}
			}
			return null;
		}

		public IItemCategory Find(string key, DataKind kinds)
		{
			// A numeric key searches by id for the given kind; for example, "2" with
			// DataKind.Books finds the seeded Books entry with id 2.
			if (int.TryParse(key, out int result))
			{
				return this.Find(result, kinds);
			}
			// A non-numeric key searches by name across all kinds, so the kinds argument has no
			// effect on this path.
			return this.Find(key, DataKind.All, CategoryLookup.ByName);
		}

		public string GetDisplayName(int id, DataKind kinds)
		{
			foreach (IItemCategory item in this)
			{
				// Uses the same exact id and kind rule as Find(int, DataKind).
				if (item.Id == id && item.Kinds == kinds)
				{
					return item.DisplayName;
				}
			}
			// An unmatched pair yields an empty string rather than null.
			return string.Empty;
		}

		public IItemCategory[] GetByKind(DataKind kinds)
		{
			List<IItemCategory> list = new List<IItemCategory>();
			foreach (IItemCategory item in this)
			{
				// Uses flag overlap, unlike the exact match in the id lookups. A request for Music
				// plus Movies returns the entries of both kinds.
				if ((item.Kinds & kinds) != 0)
				{
					list.Add(item);
				}
			}
			// Returns a new array, so changes to the collection later do not alter it.
			return list.ToArray();
		}

		IItemCategory IItemCategoryCollection.this[int index]
		{
			get
			{
				// A read-only view through the interface that uses the list indexer. An index
				// outside the list throws ArgumentOutOfRangeException.
				return base[index];
			}
		}
	}
}

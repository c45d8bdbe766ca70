using System.Collections.Generic;
using ZALRELIN.Device;
namespace A
{
	/// <summary>
	/// An iOS category collection.
	/// </summary>
	internal class CWV : DataItemList<FWV, AIP>, TIP
	{
		/// <summary>
		/// Creates an instance of FWV class then adds it to the collection.
		/// </summary>
		/// 
		/// <param name="name">
		/// Category name.
		/// </param>
		/// 
		/// <remarks>
		/// Use this method to add a category to the reminder item you're building up.
		/// </remarks>
		public AIP Z(string name, string value)
		{
			// Duplicate names are allowed, and each entry gets its own random id.
			FWV category = new FWV(name, value);
			Add(category);
			return category;
		}
		
		AIP TIP.UQ(int id)
		{
			return UQ(id);
		}
		
		/// <summary>
		/// Finds a category object of which ID is the same as the parameter value.
		/// </summary>
		/// 
		/// <param name="id">
		/// A category ID.
		/// </param>
		///	<returns>
		/// An iOS category object corresponding to the given category ID.
		/// </returns>
		public FWV UQ(int id)
		{
			// A linear search that returns the first match, or null when the id is absent.
			foreach (FWV category in (IEnumerable<AIP>) this)
			{
				if (category.NL == id)
					return category;
			}
			
			return null;
		}
		
		void TIP.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		AIP TIP.get_DR(int index)
		{
			return this[index];
		}
	}
}

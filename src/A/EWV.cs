using System.Collections.Generic;
using ZALRELIN.Device;
namespace A
{
	/// <summary>
	/// An iOS reminder alarm collection.
	/// </summary>
	internal class EWV : DataItemList<YWV, HIP>, GIP
	{
		/// <summary>
		/// Creates an alarm item and adds to the collection.
		/// </summary>
		/// 
		/// <param name="offset">
		/// Alarm time, in seconds.
		/// </param>
		/// 
		/// <returns>
		/// An iOS item object.
		/// </returns>
		public HIP Z(long offset)
		{
			HIP
				
				alarm = new YWV(offset);
			
			// The caller receives the item that is already in the collection.
			Add((YWV) alarm);
			return alarm;
		}
		
		HIP GIP.UQ(int id)
		{
			return UQ(id);
		}
		
		/// <summary>
		/// Finds an alarm of which NL value is the same as the parameter value.
		/// </summary>
		/// 
		/// <param name="id">
		/// An alarm ID.
		/// </param>
		/// 
		/// <returns>
		/// An iOS item object.
		/// </returns>
		public YWV UQ(int id)
		{
			// A linear search that returns the first match, or null when the id is absent.
			foreach (YWV alarm in (IEnumerable<HIP>) this)
			{
				if (alarm.NL == id)
					return alarm;
			}
			
			return null;
		}

		void GIP.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		HIP GIP.get_DR(int index)
		{
			return this[index];
		}
	}
}

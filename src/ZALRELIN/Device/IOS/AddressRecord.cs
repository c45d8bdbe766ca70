/*
 * Maps a postal-address entry between a device dictionary and public fields, on top of the owner
 * and label handling in the base class. FromNode lets the base parse the key and label, then reads
 * street, country, postal code, state and city. ToDictionary fills the base dictionary and writes
 * those fields back, appending extendedData to the street.
 */
using System;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
	public class AddressRecord : ContactAckRecordBase
	{
		public string address;

		public string country;

		public string province;

		public string city;

		public string street;

		public string postcode;

		public string pobox;

		public string extendedData;

		/// <summary>
		/// Shared by every instance, so the constructor locks it: System.Random is not thread-safe.
		/// </summary>
		private static readonly Random idRandom = new Random();

		public AddressRecord()
		{
			// A shared Random gives a provisional id; it is replaced when a key is parsed in
			// FromNode.
			lock (idRandom)
			{
				id = idRandom.Next();
			}
		}

		public override void FromNode(string keyStr, NSDictionary node)
		{
			base.FromNode(keyStr, node);

			street = NSDictionary.TryGetString(node, "street");
			country = NSDictionary.TryGetString(node, "country");
			// Device keys differ from field names: "postal code" maps to postcode and "state" to
			// province, and ToDictionary uses the same pairs.
			postcode = NSDictionary.TryGetString(node, "postal code");
			province = NSDictionary.TryGetString(node, "state");
			city = NSDictionary.TryGetString(node, "city");
		}

		protected override NSDictionary ToDictionary()
		{
			var dict = base.ToDictionary();

			// Street "Main St 1" with extendedData "Floor 3" is written as "Main St 1\nFloor 3"; a
			// null or empty extendedData writes the street alone.
			if (!string.IsNullOrEmpty(extendedData))
			{
				NSDictionary.TrySetNotNullString(dict, "street", street + "\n" + extendedData);
			}
			else
			{
				NSDictionary.TrySetNotNullString(dict, "street", street);
			}

			NSDictionary.TrySetNotNullString(dict, "country", country);
			NSDictionary.TrySetNotNullString(dict, "postal code", postcode);
			NSDictionary.TrySetNotNullString(dict, "state", province);
			NSDictionary.TrySetNotNullString(dict, "city", city);

			return dict;
		}

		private void SetAddressProperty(NSDictionary lableNode, string labelKey, string labelValue)
		{
			if (!string.IsNullOrEmpty(labelValue))
			{
				NSDictionary.TrySetNotNullString(lableNode, labelKey, labelValue);
			}
		}
	}
}

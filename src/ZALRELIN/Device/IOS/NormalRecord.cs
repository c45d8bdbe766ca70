/*
 * Single-value contact entry that maps the dictionary's "value" string to and from value; the
 * owner and label come from ContactAckRecordBase.
 */
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
	public class NormalRecord : ContactAckRecordBase
	{
		public string value;

		public int primary;

		public NormalRecord()
		{
		}

		public override void FromNode(string keyStr, NSDictionary node)
		{
			base.FromNode(keyStr, node);

			value = NSDictionary.TryGetString(node, "value");
		}

		protected override NSDictionary ToDictionary()
		{
			var dict = base.ToDictionary();

			NSDictionary.TrySetNotNullString(dict, "value", value);

			return dict;
		}
	}
}

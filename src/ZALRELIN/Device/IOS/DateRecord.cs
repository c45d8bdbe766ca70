/*
 * Date-valued contact entry: FromNode casts "value" to DateTime when it is present, and
 * ToDictionary always writes value, default DateTime if none was read.
 */
using System;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
	public class DateRecord : ContactAckRecordBase
	{
		public DateTime value;

		public DateRecord()
		{
		}

		public override void FromNode(string keyStr, NSDictionary node)
		{
			base.FromNode(keyStr, node);

			if (node.ContainsKey("value"))
			{
				value = (DateTime)node["value"];
			}

		}

		protected override NSDictionary ToDictionary()
		{
			var dict = base.ToDictionary();
			NSDictionary.TrySetValue(dict, "value", value);
			return dict;
		}
	}
}

/*
 * Instant-messaging contact entry that maps "user" to value and "service" to serviceprovider in
 * both directions; the owner and label come from ContactAckRecordBase.
 */
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
	public class IMNormalRecord : ContactAckRecordBase
	{
		public string serviceprovider;

		public string value;

		public int primary;

		public IMNormalRecord()
		{
		}

		public override void FromNode(string keyStr, NSDictionary node)
		{
			base.FromNode(keyStr, node);

			value = NSDictionary.TryGetString(node, "user");
			var imService = NSDictionary.TryGetString(node, "service");
			this.serviceprovider = imService;
		}

		protected override NSDictionary ToDictionary()
		{
			var dict = base.ToDictionary();

			NSDictionary.TrySetNotNullString(dict, "user", value);
			NSDictionary.TrySetNotNullString(dict, "service", serviceprovider);

			return dict;
		}
	}
}

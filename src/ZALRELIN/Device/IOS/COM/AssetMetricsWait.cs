/*
 * Waits for the "AssetMetrics" command and keeps the whole matching message, exposed as Command,
 * so callers can read it once WaitOne returns.
 */
using ZALRELIN.Device.IOS.COM;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.COM
{
	public class AssetMetricsWait:CmdWait
	{
		NSDictionary _dictionary;

		public AssetMetricsWait():
		base("AssetMetrics")
		{
		}

		public NSDictionary Command
		{
			get
			{
				return _dictionary;
			}
		}

		protected override bool DoCommand(NSDictionary dict)
		{
			_dictionary=dict;

			return true;
		}
	}
}

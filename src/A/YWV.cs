/*
 * YWV is an alarm item whose CQ copies PB from another HIP and ignores any other source.
 */
namespace A
{
	internal class YWV : WJP<QJP>, QRN
	{
		public void CQ(object source)
		{
			HIP alarm = source as HIP;

			if (alarm != null)
			{
				PB = alarm.PB;
			}
		}
	}
}
